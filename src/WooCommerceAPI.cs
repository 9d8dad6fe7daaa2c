/*
 * A persistent singleton that handles login, registration and account lookup over HTTP and reports
 * the results through public fields that the menu polls: loginRegisterProcessing while a request
 * is out, loggedIn on success and errorMessage on failure. Each entry point starts a coroutine
 * that sets the flag, sends a UnityWebRequest, clears the flag when the reply arrives, then
 * records success or reads the message from the JSON error body. A successful login or
 * registration raises GameEvents.Trigger_OnSuccessfulLogin. When nonConnectLogin is set, Login
 * skips the network and simulates a delayed success.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.Text;

public class WooCommerceAPI : MonoBehaviour
{
    public static WooCommerceAPI instance;

    public bool loginRegisterProcessing;
    public bool loggedIn;
    public string errorMessage;

    /// <summary>
    /// When set, Login never contacts the server and always succeeds.
    /// </summary>
    public bool nonConnectLogin;

    /// <summary>
    /// Matches the code and message fields of a JSON error body; only message is read.
    /// </summary>
    [System.Serializable]
    private class ErrorResponse
    {
        public string code;
        public string message;
    }

    private void Awake()
    {
        if (instance == null)
        {
            DontDestroyOnLoad(gameObject);
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Customer records path, used both for lookup by email and for account creation; the key and
    /// secret below form the Basic auth header for those calls.
    /// </summary>
    private string baseURL = "https://shop.example/wp-json/wc/v3/customers";
    private string consumerKey = "YOUR_CONSUMER_KEY";
    private string consumerSecret = "YOUR_CONSUMER_SECRET";

    public void Login(string email, string password)
    {
        if (nonConnectLogin)
        {
            Debug.LogWarning("Non-connect login enabled. Using random dummy login.");

            // loggedIn is set before the simulated delay; StartCoroutine runs SimulateDummyLogin
            // up to its first wait right away, so the processing flag is already set when Login
            // returns.
            loggedIn = true;
            errorMessage = "";

            // Integer Random.Range leaves out the upper bound, so the number falls in 1000 to 9998
            // and the password in 100000 to 999998.
            string randomEmail = "dummy_" + UnityEngine.Random.Range(1000, 9999) + "@example.com";
            string randomPass = UnityEngine.Random.Range(100000, 999999).ToString();

            StartCoroutine(SimulateDummyLogin(randomEmail, randomPass));
        }
        else
        {
            StartCoroutine(LoginToGame(email, password));
        }
    }

    public void GetUserAccount(string email)
    {
        StartCoroutine(GetAccountData(email));
    }

    // Called by menu to attempt to connect
    private IEnumerator LoginToGame(string email, string password)
    {
        // Set before sending and cleared as soon as the reply arrives, whatever the result; the
        // menu's LoginRegisterThread waits on this flag.
        loginRegisterProcessing = true;

        string url = "https://shop.example/wp-json/game/v1/login";
        // The body is built by hand, so both values go through EscapeJson first.
        string json = "{\"email\": \"" + EscapeJson(email) + "\", \"password\": \"" + EscapeJson(password) + "\"}";

        using UnityWebRequest request = new UnityWebRequest(url, "POST")
        {
            uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json)),
            downloadHandler = new DownloadHandlerBuffer()
        };

        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.SendWebRequest();

        loginRegisterProcessing = false;

        if (request.result == UnityWebRequest.Result.Success)
        {
            loggedIn = true;
            errorMessage = "";
            Debug.Log($"Login Successful: {request.downloadHandler.text}");
            GameEvents.Trigger_OnSuccessfulLogin();
        }
        else
        {
            // On failure loggedIn is left as it was, and errorMessage is read from the reply body.
            ExtractErrorMessage(request.downloadHandler.text);
            Debug.LogError($"Login Failed: {errorMessage}");
        }
    }

    private IEnumerator GetAccountData(string email)
    {
        loginRegisterProcessing = true;

        // EscapeURL stops characters such as @ and + from breaking the query, and a null email
        // becomes an empty value.
        string url = $"{baseURL}?email={UnityWebRequest.EscapeURL(email ?? "")}";

        using UnityWebRequest request = UnityWebRequest.Get(url);

        // Basic auth joins key and secret with a colon, then ASCII-encodes and Base64-encodes the
        // result.
        string authHeader = "Basic " + System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(consumerKey + ":" + consumerSecret));
        request.SetRequestHeader("Authorization", authHeader);

        yield return request.SendWebRequest();

        loginRegisterProcessing = false;

        if (request.result == UnityWebRequest.Result.Success)
        {
            // An e-mail that no customer has comes back as an empty list, which logs nobody in.
            if (request.downloadHandler.text.Trim() != "[]")
            {
                // A found account sets loggedIn but, unlike login, does not clear errorMessage or
                // raise the login event.
                loggedIn = true;
            }

            Debug.Log($"Account Data: {request.downloadHandler.text}");
        }
        else
        {
            ExtractErrorMessage(request.downloadHandler.text);
            Debug.LogError($"Error: {errorMessage}");
        }
    }

    // Called by Login Menu to Create an Account
    public void RegisterUser(string email, string username, string password)
    {
        StartCoroutine(CreateGameAccount(email, username, password));
    }

    private IEnumerator CreateGameAccount(string email, string username, string password)
    {
        loginRegisterProcessing = true;

        // Registration posts to the same customer path used for lookup, with the same Basic auth.
        string post_url = baseURL;

        string jsonData = "{\"email\": \"" + EscapeJson(email) + "\", \"username\": \"" + EscapeJson(username) + "\", \"password\": \"" + EscapeJson(password) + "\"}";

        using UnityWebRequest request = new UnityWebRequest(post_url, "POST")
        {
            uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(jsonData)),
            downloadHandler = new DownloadHandlerBuffer()
        };

        string authHeader = "Basic " + System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(consumerKey + ":" + consumerSecret));
        request.SetRequestHeader("Authorization", authHeader);
        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.SendWebRequest();

        loginRegisterProcessing = false;

        if (request.result == UnityWebRequest.Result.Success)
        {
            // A newly created account counts as logged in straight away, the same as a successful
            // login.
            loggedIn = true;
            errorMessage = "";

            Debug.Log($"Account Created: {request.downloadHandler.text}");
            GameEvents.Trigger_OnSuccessfulLogin();
        }
        else
        {
            ExtractErrorMessage(request.downloadHandler.text);
            Debug.LogError($"Error: {errorMessage}");
        }
    }

    private static string EscapeJson(string value)
    {
        if (value == null) return "";
        // Backslashes are escaped before quotes so that the backslashes added in front of quotes
        // are not doubled again; a"b becomes a\"b and a\b becomes a\\b. A null value becomes an
        // empty string.
        return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }

    private void ExtractErrorMessage(string jsonResponse)
    {
        try
        {
            // A null parse result or a missing message gives Unknown error, and a parse exception
            // gives Invalid response format.
            ErrorResponse error = JsonUtility.FromJson<ErrorResponse>(jsonResponse);
            errorMessage = error?.message ?? "Unknown error";
        }
        catch (System.Exception)
        {
            errorMessage = "Invalid response format";
        }
    }

    /// <summary>
    /// Holds the processing flag for one second and raises the success event before clearing the
    /// flag.
    /// </summary>
    private IEnumerator SimulateDummyLogin(string email, string password)
    {
        loginRegisterProcessing = true;

        yield return new WaitForSeconds(1f);

        Debug.Log($"Dummy Login Complete - Email: {email}");
        GameEvents.Trigger_OnSuccessfulLogin();

        loginRegisterProcessing = false;
    }
}
