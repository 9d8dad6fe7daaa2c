// Stand-in for the PlayFab client SDK (PlayFabClientAPI, PlayFabError): an in-process title service whose
// accounts, user data and statistics live in a JSON file (env PLAYFAB_DATA, default persistentDataPath/playfab.json).
// Calls are answered in order on a later frame from UnityEngine.Engine.PreUpdate, as the SDK's callbacks are.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab
{
    /// <summary>
    /// Carries no Error code, HttpCode or HttpStatus, unlike the SDK's PlayFabError, so callers can
    /// tell one failure from another only by its message and details.
    /// </summary>
    public class PlayFabError
    {
        public string ApiEndpoint;
        public string ErrorMessage;
        public Dictionary<string, List<string>> ErrorDetails;

        // Same layout as the SDK's report: endpoint, message, then one line per invalid field.
        public string GenerateErrorReport()
        {
            var sb = new StringBuilder(ApiEndpoint + ": " + ErrorMessage);
            foreach (var pair in ErrorDetails ?? new Dictionary<string, List<string>>())
                foreach (var msg in pair.Value)
                    sb.Append("\n" + pair.Key + ": " + msg);
            return sb.ToString();
        }
    }

    public static class PlayFabClientAPI
    {
        class Account
        {
            public string PlayFabId, CustomId, Email, PasswordHash, DisplayName;
            public Dictionary<string, string> Data = new Dictionary<string, string>();
            public Dictionary<string, int> Statistics = new Dictionary<string, int>();
        }

        class Fail : Exception
        {
            public Dictionary<string, List<string>> Details;
            public Fail(string message, Dictionary<string, List<string>> details = null) : base(message) { Details = details; }
        }

        static readonly Queue<Action> answers = new Queue<Action>();
        static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
        static List<Account> accounts;
        static string loadedFrom;
        // The logged-in account, as the SDK's session ticket; each call takes it when it is made.
        static Account player;

        static void Dispatch()
        {
            // Only answers queued before this frame go out, so calls made from a callback are answered next frame.
            for (int n = answers.Count; n > 0; n--)
                answers.Dequeue()();
        }

        public static void ForgetAllCredentials()
        {
            player = null;
            answers.Clear();
        }

        static string DataFile => Environment.GetEnvironmentVariable("PLAYFAB_DATA") ?? Path.Combine(Application.persistentDataPath, "playfab.json");

        static List<Account> Accounts()
        {
            if (loadedFrom != DataFile)
            {
                loadedFrom = DataFile;
                accounts = File.Exists(loadedFrom) ? JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(loadedFrom), json) : new List<Account>();
                player = null;
            }
            return accounts;
        }

        static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(loadedFrom)));
            File.WriteAllText(loadedFrom, JsonSerializer.Serialize(accounts, json));
        }

        static string Hash(string password) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? "")));

        static Account ByEmail(string email) => Accounts().Find(a => string.Equals(a.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

        static Account NewAccount()
        {
            var a = new Account { PlayFabId = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant() };
            Accounts().Add(a);
            return a;
        }

        static void Check(Dictionary<string, List<string>> bad, string field, bool ok, string message)
        {
            if (!ok) bad[field] = new List<string> { message };
        }

        static bool DisplayNameOk(string name) => name != null && name.Length >= 3 && name.Length <= 25;

        // Queues the answer: work runs on a later frame against the account logged in at call time, and its
        // result or failure goes to the matching callback.
        static void Call<T>(Action<T> ok, Action<PlayFabError> fail, bool needsLogin, Func<Account, T> work, [CallerMemberName] string api = null)
        {
            Account who = player;
            // Engine.Reset drops every PreUpdate handler, so the dispatcher is hooked again on each call.
            Engine.PreUpdate -= Dispatch;
            Engine.PreUpdate += Dispatch;
            answers.Enqueue(() =>
            {
                T result;
                try
                {
                    if (needsLogin && who == null) throw new Fail("Log in first to make this call");
                    result = work(who);
                }
                catch (Fail f)
                {
                    fail?.Invoke(new PlayFabError { ApiEndpoint = "/Client/" + api, ErrorMessage = f.Message, ErrorDetails = f.Details });
                    return;
                }
                ok?.Invoke(result);
            });
        }

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> ok, Action<PlayFabError> fail)
        {
            Call(ok, fail, false, _ =>
            {
                if (string.IsNullOrEmpty(request.CustomId)) throw new Fail("Some of the fields were refused");
                Account a = Accounts().Find(x => x.CustomId == request.CustomId);
                if (a == null && request.CreateAccount == true)
                {
                    a = NewAccount();
                    a.CustomId = request.CustomId;
                    Save();
                }
                player = a ?? throw new Fail("No such player");
                return new LoginResult();
            });
        }

        public static void RegisterPlayFabUser(RegisterPlayFabUserRequest request, Action<RegisterPlayFabUserResult> ok, Action<PlayFabError> fail)
        {
            Call(ok, fail, false, _ =>
            {
                var bad = new Dictionary<string, List<string>>();
                Check(bad, "Email", Regex.IsMatch(request.Email ?? "", @"^[^@\s]+@[^@\s]+\.[^@\s]+$"), "This is not an e-mail address.");
                Check(bad, "Password", request.Password != null && request.Password.Length >= 6 && request.Password.Length <= 100, "A password takes 6 to 100 characters.");
                Check(bad, "DisplayName", request.DisplayName == null || DisplayNameOk(request.DisplayName), "A name takes 3 to 25 characters.");
                if (bad.Count > 0) throw new Fail("Some of the fields were refused", bad);
                if (ByEmail(request.Email) != null) throw new Fail("This e-mail address is already registered");

                Account a = NewAccount();
                a.Email = request.Email.Trim();
                a.PasswordHash = Hash(request.Password);
                a.DisplayName = request.DisplayName;
                Save();
                // Registering also signs the new player in, as the service returns a session with it.
                player = a;
                return new RegisterPlayFabUserResult();
            });
        }

        public static void LoginWithEmailAddress(LoginWithEmailAddressRequest request, Action<LoginResult> ok, Action<PlayFabError> fail)
        {
            Call(ok, fail, false, _ =>
            {
                Account a = ByEmail(request.Email) ?? throw new Fail("No such player");
                if (a.PasswordHash != Hash(request.Password)) throw new Fail("The e-mail address or the password is wrong");
                player = a;
                return new LoginResult();
            });
        }

        public static void SendAccountRecoveryEmail(SendAccountRecoveryEmailRequest request, Action<SendAccountRecoveryEmailResult> ok, Action<PlayFabError> fail)
        {
            Call(ok, fail, false, _ =>
            {
                Account a = ByEmail(request.Email) ?? throw new Fail("No such player");
                // No mail leaves this machine; the log line stands for the recovery mail.
                Debug.Log("PlayFab: account recovery mail sent to " + a.Email);
                return new SendAccountRecoveryEmailResult();
            });
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> ok, Action<PlayFabError> fail)
        {
            Call(ok, fail, true, a =>
            {
                if (!DisplayNameOk(request.DisplayName))
                    throw new Fail("Some of the fields were refused", new Dictionary<string, List<string>> { { "DisplayName", new List<string> { "A name takes 3 to 25 characters." } } });
                // Nothing checks whether another player already has this name, while the service
                // refuses a display name that is taken in the title.
                a.DisplayName = request.DisplayName;
                Save();
                return new UpdateUserTitleDisplayNameResult();
            });
        }

        /// <summary>
        /// Always answers for the logged-in player. The SDK's request can also name another player
        /// by PlayFabId, Email, Username or TitleDisplayName, and this request has none of those
        /// fields.
        /// </summary>
        public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> ok, Action<PlayFabError> fail)
        {
            Call(ok, fail, true, a => new GetAccountInfoResult
            {
                AccountInfo = new UserAccountInfo { PlayFabId = a.PlayFabId, TitleInfo = new UserTitleInfo { DisplayName = a.DisplayName } }
            });
        }

        /// <summary>
        /// Always returns every key of the caller. The SDK's request can pick Keys or another
        /// PlayFabId, and its records also carry LastUpdated and Permission.
        /// </summary>
        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> ok, Action<PlayFabError> fail)
        {
            // A player with no data gets no Data at all, as the service leaves the empty field out.
            Call(ok, fail, true, a => new GetUserDataResult
            {
                Data = a.Data.Count == 0 ? null : a.Data.ToDictionary(p => p.Key, p => new UserDataRecord { Value = p.Value })
            });
        }

        /// <summary>
        /// This request has no KeysToRemove, unlike the SDK's, so a stored key can be overwritten
        /// here but never deleted.
        /// </summary>
        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> ok, Action<PlayFabError> fail)
        {
            Call(ok, fail, true, a =>
            {
                foreach (var pair in request.Data ?? new Dictionary<string, string>())
                    a.Data[pair.Key] = pair.Value ?? "";
                Save();
                return new UpdateUserDataResult();
            });
        }

        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> ok, Action<PlayFabError> fail)
        {
            // Any statistic is written, while the service refuses statistic updates from clients
            // unless the title's settings allow them.
            Call(ok, fail, true, a =>
            {
                // Statistics keep the last value sent, the service's default aggregation.
                foreach (StatisticUpdate s in request.Statistics)
                    a.Statistics[s.StatisticName] = s.Value;
                Save();
                return new UpdatePlayerStatisticsResult();
            });
        }

        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> ok, Action<PlayFabError> fail)
        {
            Call(ok, fail, true, _ => new GetLeaderboardResult
            {
                Leaderboard = Accounts().Where(a => a.Statistics.ContainsKey(request.StatisticName))
                    .OrderByDescending(a => a.Statistics[request.StatisticName])
                    .Select(a => new PlayerLeaderboardEntry { DisplayName = a.DisplayName, StatValue = a.Statistics[request.StatisticName] })
                    .Skip(request.StartPosition).Take(request.MaxResultsCount ?? 10).ToList()
            });
        }

        public static void GetTime(GetTimeRequest request, Action<GetTimeResult> ok, Action<PlayFabError> fail)
        {
            // PLAYFAB_TIME_OFFSET_DAYS moves the service clock, to see day-based rewards on later days.
            double.TryParse(Environment.GetEnvironmentVariable("PLAYFAB_TIME_OFFSET_DAYS"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double days);
            Call(ok, fail, true, _ => new GetTimeResult { Time = DateTime.UtcNow.AddDays(days) });
        }
    }
}
