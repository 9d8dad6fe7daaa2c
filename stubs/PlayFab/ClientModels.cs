// Stand-in for the PlayFab SDK's PlayFab.ClientModels: the requests and results of the client calls the game makes.
using System;
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    public class LoginWithCustomIDRequest { public string CustomId; public bool? CreateAccount; }
    public class LoginWithEmailAddressRequest { public string Email; public string Password; }
    public class RegisterPlayFabUserRequest { public string Email; public string Password; public string DisplayName; }
    /// <summary>
    /// Empty, unlike the SDK's LoginResult, which carries PlayFabId, SessionTicket and
    /// NewlyCreated.
    /// </summary>
    public class LoginResult { }
    public class RegisterPlayFabUserResult { }

    public class UpdateUserTitleDisplayNameRequest { public string DisplayName; }
    public class UpdateUserTitleDisplayNameResult { }

    public class GetAccountInfoRequest { }
    public class GetAccountInfoResult { public UserAccountInfo AccountInfo; }
    public class UserAccountInfo { public string PlayFabId; public UserTitleInfo TitleInfo; }
    public class UserTitleInfo { public string DisplayName; }

    public class GetUserDataRequest { }
    public class GetUserDataResult { public Dictionary<string, UserDataRecord> Data; }
    public class UserDataRecord { public string Value; }
    public class UpdateUserDataRequest { public Dictionary<string, string> Data; }
    public class UpdateUserDataResult { }

    public class SendAccountRecoveryEmailRequest { public string Email; public string TitleId; }
    public class SendAccountRecoveryEmailResult { }

    public class StatisticUpdate { public string StatisticName; public int Value; }
    public class UpdatePlayerStatisticsRequest { public List<StatisticUpdate> Statistics; }
    public class UpdatePlayerStatisticsResult { }
    public class GetLeaderboardRequest { public string StatisticName; public int StartPosition; public int? MaxResultsCount; }
    public class GetLeaderboardResult { public List<PlayerLeaderboardEntry> Leaderboard; }
    /// <summary>
    /// The SDK's entry also has Position and PlayFabId.
    /// </summary>
    public class PlayerLeaderboardEntry { public string DisplayName; public int StatValue; }

    public class GetTimeRequest { }
    public class GetTimeResult { public DateTime Time; }
}
