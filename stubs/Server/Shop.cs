// Stand-in for the shop's WordPress/WooCommerce REST API that WooCommerceAPI calls: customers create and
// look-up (wc/v3, Basic authorization with the consumer key and secret) and the game's login (game/v1).
// Customers are kept in memory; errors come back as the shop sends them, {"code","message","data"}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

public static class Shop
{
    private class Customer
    {
        public int id;
        public string email;
        public string username;
        public string password;
        public string created;
    }

    private static readonly List<Customer> customers = new List<Customer>();

    // Starts listening at the prefix (e.g. "http://127.0.0.1:5080/") and returns; requests are served on a worker task.
    public static void Start(string prefix, string consumerKey, string consumerSecret)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext c = await listener.GetContextAsync();
                try
                {
                    int status;
                    object body;
                    try
                    {
                        lock (customers) status = Handle(c.Request, consumerKey, consumerSecret, out body);
                    }
                    catch (Exception e)
                    {
                        status = Error(500, "internal_server_error", e.Message, out body);
                    }
                    byte[] bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(body));
                    c.Response.StatusCode = status;
                    c.Response.ContentType = "application/json; charset=UTF-8";
                    c.Response.ContentLength64 = bytes.Length;
                    c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    c.Response.Close();
                }
                catch (Exception e)
                {
                    // A client that went away must not stop the shop.
                    Console.WriteLine("Shop: " + e.Message);
                }
            }
        });
        Console.WriteLine("Shop listening at " + prefix);
    }

    private static int Handle(HttpListenerRequest req, string key, string secret, out object body)
    {
        string path = req.Url.AbsolutePath.TrimEnd('/');
        bool customersRoute = path == "/wp-json/wc/v3/customers";
        if (customersRoute && req.HttpMethod == "GET")
        {
            if (!Authorized(req, key, secret, "woocommerce_rest_cannot_view", "Listing customers needs the shop key.", out body)) return 401;
            string email = req.QueryString["email"];
            // Every matching customer comes back in one list with no paging, whereas WooCommerce
            // pages this listing, ten customers per page unless per_page asks for more.
            body = customers.FindAll(x => string.IsNullOrEmpty(email) || Same(x.email, email)).ConvertAll(View);
            return 200;
        }
        if (req.HttpMethod != "POST" || !(customersRoute || path == "/wp-json/game/v1/login"))
        {
            return Error(404, "rest_no_route", "The shop has nothing at this address for this method.", out body);
        }
        if (customersRoute && !Authorized(req, key, secret, "woocommerce_rest_cannot_create", "Creating customers needs the shop key.", out body)) return 401;

        Dictionary<string, string> f = new Dictionary<string, string>();
        try
        {
            using (JsonDocument doc = JsonDocument.Parse(new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd()))
            {
                foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                {
                    if (p.Value.ValueKind == JsonValueKind.String) f[p.Name] = p.Value.GetString();
                }
            }
        }
        catch (Exception)
        {
            return Error(400, "rest_invalid_json", "The request body could not be read as JSON.", out body);
        }
        // Creating a customer here needs a username and a password as well, whereas WooCommerce's
        // own customer endpoint requires only the e-mail address.
        string[] needed = customersRoute ? new[] { "email", "username", "password" } : new[] { "email", "password" };
        List<string> missing = new List<string>(Array.FindAll(needed, n => string.IsNullOrEmpty(f.GetValueOrDefault(n))));
        if (missing.Count > 0)
        {
            return Error(400, "rest_missing_callback_param", "These fields are required: " + string.Join(", ", missing), out body);
        }

        Customer found = customers.Find(x => Same(x.email, f["email"]));
        if (customersRoute)
        {
            if (!System.Text.RegularExpressions.Regex.IsMatch(f["email"], @"^[^@\s]+@[^@\s]+$"))
            {
                return Error(400, "registration-error-invalid-email", "That e-mail address does not look right.", out body);
            }
            if (found != null)
            {
                return Error(400, "registration-error-email-exists", "This e-mail address already has an account; log in with it instead.", out body);
            }
            if (customers.Exists(x => Same(x.username, f["username"])))
            {
                return Error(400, "registration-error-username-exists", "This user name is taken; pick a different one.", out body);
            }
            Customer c = new Customer { id = customers.Count + 1, email = f["email"], username = f["username"], password = f["password"], created = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss") };
            customers.Add(c);
            body = View(c);
            return 201;
        }
        if (found == null)
        {
            return Error(401, "invalid_email", "No account uses this e-mail address.", out body);
        }
        if (found.password != f["password"])
        {
            return Error(401, "incorrect_password", "Wrong password for " + found.email + ".", out body);
        }
        body = new { success = true, user_id = found.id, email = found.email, username = found.username };
        return 200;
    }

    // Basic authorization must carry the consumer key and secret the shop was started with.
    private static bool Authorized(HttpListenerRequest req, string key, string secret, string code, string message, out object body)
    {
        // Basic credentials are accepted here over plain HTTP too, whereas WooCommerce takes them
        // only over HTTPS and expects OAuth 1.0a signed requests over HTTP.
        string header = req.Headers["Authorization"];
        body = null;
        if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
        {
            Error(401, code, message, out body);
            return false;
        }
        string[] pair;
        try
        {
            pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())).Split(':', 2);
        }
        catch (FormatException)
        {
            pair = new string[0];
        }
        if (pair.Length != 2 || pair[0] != key)
        {
            Error(401, "woocommerce_rest_authentication_error", "The shop key is not the one the shop knows.", out body);
            return false;
        }
        if (pair[1] != secret)
        {
            Error(401, "woocommerce_rest_authentication_error", "The shop secret does not go with this key.", out body);
            return false;
        }
        return true;
    }

    private static int Error(int status, string code, string message, out object body)
    {
        body = new { code, message, data = new { status } };
        return status;
    }

    private static object View(Customer c)
    {
        // Only these five fields come back, whereas a WooCommerce customer also carries first and
        // last names, billing and shipping addresses and more.
        return new { id = c.id, date_created = c.created, email = c.email, username = c.username, role = "customer" };
    }

    private static bool Same(string a, string b)
    {
        return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }
}
