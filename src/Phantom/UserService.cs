/*
 * Turns sign-in, registration, guest sign-up, account linking and socket lookup into HTTP POSTs
 * built with PhantomRequest, and turns player actions into message objects sent with Send. Every
 * outcome goes to the caller's callback as a UserServiceResult, never as a return value. An HTTP
 * reply with status 200 maps to SUCCESS, and any other reply goes through
 * GetResult(PhantomResponse), which reads the status and, for 400 and 404, a numeric resultCode.
 * Message replies go through GetResult(int, string), which maps 400 and 404 by parsing the reply
 * text as an enum name. Pack, reward and code calls also deserialize the reply's Data JSON into a
 * typed payload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using WebSocketEvents;

namespace Phantom
{
    public static class UserService
    {
        /// <summary>
        /// The platform name is joined straight onto REGISTER_URL and AUTHENTICATE_URL with no
        /// separator, e.g. AUTHENTICATE_URL + "Facebook" gives /api/users/authenticateWithFacebook.
        /// </summary>
        private const string REGISTER_URL = "/api/users/registerWith";
        private const string AUTHENTICATE_URL = "/api/users/authenticateWith";
        private const string REGISTER_GUEST_URL = "/api/users/registerGuest";

        private const string LINK_WITH_FACEBOOK_URL = "/api/users/linkWithFacebook";
        private const string LINK_WITH_GC_URL = "/api/users/linkWithGameCenter";
        private const string LINK_WITH_GPGS_URL = "/api/users/linkWithGooglePlay";

        /// <summary>
        /// GET_WS_URL_URL is the lookup call, while WS_URL is not called directly: GetSocketURL
        /// appends it to the host the lookup returns.
        /// </summary>
        private const string GET_WS_URL_URL = "/api/server/locatePlayer";
        private const string WS_URL = "/api/server/ws";

        /**********************************************************************************************************/

        public static void AuthenticateWithGooglePlay(string gpgsId, Action<UserServiceResult> callback)
        {
            // Make the info dictionary.
            Dictionary<string, string> info = new Dictionary<string, string>()
            {
                {"googlePlayId", gpgsId}
            };

            // The dictionary keys are posted verbatim as form field names by AuthenticateGeneric.
            AuthenticateGeneric("GooglePlay", info, callback);
        }

        public static void AuthenticateWithFacebook(string facebookToken, Action<UserServiceResult> callback)
        {
            Dictionary<string, string> info = new Dictionary<string, string>()
            {
                {"facebookToken", facebookToken}
            };

            AuthenticateGeneric("Facebook", info, callback);
        }

        /// <summary>
        /// Builds one POST to the platform-specific authenticate path, copies every userInfo pair
        /// into a form field and sends it, and the callback fires later from the response lambda.
        /// </summary>
        private static void AuthenticateGeneric(string platform, Dictionary<string, string> userInfo, Action<UserServiceResult> callback)
        {
            // The lambda captures platform, userInfo and callback so the shared handler has them
            // when the reply arrives.
            PhantomRequest request = new PhantomRequest(PhantomServices.ServiceUrlFor(AUTHENTICATE_URL + platform), PhantomMethods.POST,
                (req, res) =>
                {
                    AuthenticateLoginCallback(platform, userInfo, callback, req, res);
                });

            // Fields are added after construction but before Send, so they are part of the posted
            // form.
            foreach (var item in userInfo)
            {
                request.AddField(item.Key, item.Value);
            }

            request.Send();
        }


        // When the login request completes.
        private static void AuthenticateLoginCallback(string platform, Dictionary<string, string> userInfo, Action<UserServiceResult> callback,
            PhantomRequest request, PhantomResponse response)
        {
            // Only status 200 counts as success, e.g. 401 becomes AUTHENTICATION_FAILED, and 0 or
            // 500 becomes CONNECTION_FAILED, through GetResult.
            callback(response.StatusCode == 200
                ? UserServiceResult.SUCCESS
                : GetResult(response));
        }

        /**********************************************************************************************************/

        public static void RegisterWithGooglePlay(string gpgsId, string alias, Action<UserServiceResult> callback)
        {
            // Make the info dictionary.
            Dictionary<string, string> info = new Dictionary<string, string>();
            info.Add("googlePlayId", gpgsId);
            info.Add("alias", alias);

            // Unlike authentication, registering with this platform also posts the alias field.
            RegisterGeneric("GooglePlay", info, callback);
        }

        public static void RegisterWithFacebook(string facebookToken, Action<UserServiceResult> callback)
        {
            // Make the info dictionary.
            Dictionary<string, string> info = new Dictionary<string, string>();
            info.Add("facebookToken", facebookToken);

            RegisterGeneric("Facebook", info, callback);
        }

        // Sends the register request.
        private static void RegisterGeneric(string platform, Dictionary<string, string> userInfo, Action<UserServiceResult> callback)
        {
            // The reply is mapped inline, so a 200 reports SUCCESS to the caller directly from
            // this lambda.
            PhantomRequest request = new PhantomRequest(PhantomServices.ServiceUrlFor(REGISTER_URL + platform), PhantomMethods.POST,
                (req, res) =>
                {
                    callback(res.StatusCode == 200
                        ? UserServiceResult.SUCCESS
                        : GetResult(res));
                });

            foreach (var item in userInfo)
            {
                request.AddField(item.Key, item.Value);
            }

            request.Send();
        }

        // When the register request completes.
        private static void RegisterCallback(string platform, Dictionary<string, string> userInfo, Action<UserServiceResult> callback,
            PhantomRequest request, PhantomResponse response)
        {
            // OK.
            if (response.StatusCode == 200)
            {
                AuthenticateGeneric(platform, userInfo, callback);
            }
            // Anything else.
            else
            {
                callback(GetResult(response));
            }
        }

        /**********************************************************************************************************/

        public static void RegisterAsGuest(Action<UserServiceResult> callback)
        {
            // Posts with no form fields at all, and only the status code of the reply is used.
            PhantomRequest request = new PhantomRequest(PhantomServices.ServiceUrlFor(REGISTER_GUEST_URL), PhantomMethods.POST,
                (req, res) =>
                {
                    callback(res.StatusCode == 200
                        ? UserServiceResult.SUCCESS
                        : GetResult(res));
                });

            request.Send();
        }

        /**********************************************************************************************************/

        public static void LinkWithFacebook(string facebookToken, bool overrideAccount, Action<UserServiceResult> callback)
        {
            PhantomRequest request = new PhantomRequest(PhantomServices.ServiceUrlFor(LINK_WITH_FACEBOOK_URL), PhantomMethods.POST,
                (req, res) =>
                {
                    callback(res.StatusCode == 200
                        ? UserServiceResult.SUCCESS
                        : GetResult(res));
                });
            
            request.AddField("facebookToken", facebookToken);
            // bool.ToString yields "True" or "False" with a capital first letter, and that exact
            // text is what gets posted.
            request.AddField("overrideAccount", overrideAccount.ToString());
            
            request.Send();
        }
        
        public static void LinkWithGooglePlay(string gpgsId, bool overrideAccount, Action<UserServiceResult> callback)
        {
            PhantomRequest request = new PhantomRequest(PhantomServices.ServiceUrlFor(LINK_WITH_GPGS_URL), PhantomMethods.POST,
                (req, res) =>
                {
                    callback(res.StatusCode == 200
                        ? UserServiceResult.SUCCESS
                        : GetResult(res));
                });
            
            request.AddField("googlePlayId", gpgsId);
            request.AddField("overrideAccount", overrideAccount.ToString());
            
            request.Send();
        }

        /**********************************************************************************************************/

        public static void GetSocketURL(Action<UserServiceResult, string> callback)
        {
            PhantomRequest request = new PhantomRequest(PhantomServices.ServiceUrlFor(GET_WS_URL_URL), PhantomMethods.POST,
                (req, res) =>
                {
                    if (res.StatusCode == 200)
                    {
                        var responseDict = MiniJsonExtensions.hashtableFromJson(res.DataAsText);
                        string ws_url = "ws://" + responseDict["socketPath"].ToString() + WS_URL;
                        callback(UserServiceResult.SUCCESS, ws_url);
                    }
                    else
                    {
                        // On failure the URL argument is null, so callers must check the result
                        // before using the URL.
                        callback(GetResult(res), null);
                    }
                });

            request.Send();
        }

        /**********************************************************************************************************/
        
        public static void ChangeProfilePicture(int profilePicId, Action<UserServiceResult> callback)
        {
            // Message replies expose Successful, Code and Message, and failures go through the
            // int/string overload of GetResult rather than the HTTP one.
            ChangeProfilePicMessage message = new ChangeProfilePicMessage(profilePicId,
                (serverResponseMessage)
                    => callback(serverResponseMessage.Successful
                        ? UserServiceResult.SUCCESS
                        : GetResult(serverResponseMessage.Code, serverResponseMessage.Message)));

            message.Send();
        }

        /**********************************************************************************************************/
        
        public static void ChangeAlias(string newAlias, Action<UserServiceResult> callback)
        {
            ChangeAliasMessage message = new ChangeAliasMessage(newAlias,
                (serverResponseMessage)
                    => callback(serverResponseMessage.Successful
                        ? UserServiceResult.SUCCESS
                        : GetResult(serverResponseMessage.Code, serverResponseMessage.Message)));

            message.Send();
        }

        /**********************************************************************************************************/

        public static void ClaimAdReward(int reward, Action<UserServiceResult> callback)
        {
            ClaimAdRewardMessage message = new ClaimAdRewardMessage(reward,
                (serverResponseMessage)
                    => callback(serverResponseMessage.Successful
                        ? UserServiceResult.SUCCESS
                        : GetResult(serverResponseMessage.Code, serverResponseMessage.Message)));

            message.Send();
        }

        /**********************************************************************************************************/

        public static void UpgradeCommonCard(CardType cardType, Action<UserServiceResult> callback)
        {
            UpgradeCardMessage message = new UpgradeCardMessage(cardType,
                (serverResponseMessage)
                    => callback(serverResponseMessage.Successful
                        ? UserServiceResult.SUCCESS
                        : GetResult(serverResponseMessage.Code, serverResponseMessage.Message)));

            message.Send();
        }

        /**********************************************************************************************************/

        public static void SetDeck(List<CardType> deck, Action<UserServiceResult> callback)
        {
            SetDeckMessage message = new SetDeckMessage(deck,
                (serverResponseMessage)
                    => callback(serverResponseMessage.Successful
                        ? UserServiceResult.SUCCESS
                        : GetResult(serverResponseMessage.Code, serverResponseMessage.Message)));

            message.Send();
        }

        /**********************************************************************************************************/

        public static void ConsumePack(PackType packType, Action<UserServiceResult, ConsumePackResponseData> callback)
        {
            ConsumePackMessage message = new ConsumePackMessage(packType,
                (serverResponseMessage)
                    =>
                {
                    // The payload is deserialized whenever Data is non-null, even when Successful
                    // is false, and is null otherwise, so the caller gets both the mapped result
                    // and any data the server sent.
                    callback(serverResponseMessage.Successful
                        ? UserServiceResult.SUCCESS
                        : GetResult(serverResponseMessage.Code, serverResponseMessage.Message),
                        serverResponseMessage.Data == null ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<ConsumePackResponseData>(serverResponseMessage.Data));
                });

            message.Send();
        }

        /**********************************************************************************************************/

        public static void ConsumeTimePackReward(Action<UserServiceResult, ConsumeTimePackResponseData> callback)
        {
            ConsumeTimePackRewardMessage message = new ConsumeTimePackRewardMessage(
                (serverResponseMessage)
                    =>
                {
                    // Same pattern as ConsumePack: only the payload type differs, and the result
                    // mapping is identical.
                    callback(serverResponseMessage.Successful
                        ? UserServiceResult.SUCCESS
                        : GetResult(serverResponseMessage.Code, serverResponseMessage.Message),
                        serverResponseMessage.Data == null ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<ConsumeTimePackResponseData>(serverResponseMessage.Data));
                });

            message.Send();
        }

        /**********************************************************************************************************/

        public static void ConsumeGoalPackReward(Action<UserServiceResult, ConsumeGoalPackResponseData> callback)
        {
            ConsumeGoalPackRewardMessage message = new ConsumeGoalPackRewardMessage(
                (serverResponseMessage)
                    =>
                {
                    callback(serverResponseMessage.Successful
                        ? UserServiceResult.SUCCESS
                        : GetResult(serverResponseMessage.Code, serverResponseMessage.Message),
                        serverResponseMessage.Data == null ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<ConsumeGoalPackResponseData>(serverResponseMessage.Data));
                });

            message.Send();
        }

        /**********************************************************************************************************/

        public static void ConsumeDailyReward(Action<UserServiceResult, ConsumeDailyRewardResponseData> callback)
        {
            ConsumeDailyRewardMessage message = new ConsumeDailyRewardMessage(
                (serverResponseMessage)
                    =>
                {
                    callback(serverResponseMessage.Successful
                        ? UserServiceResult.SUCCESS
                        : GetResult(serverResponseMessage.Code, serverResponseMessage.Message),
                        serverResponseMessage.Data == null ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<ConsumeDailyRewardResponseData>(serverResponseMessage.Data));
                });

            message.Send();
        }

        /**********************************************************************************************************/
        
        public static void RedeemCode(string code, Action<UserServiceResult, RedeemCodeResponseData> callback)
        {
            RedeemCodeMessage message = new RedeemCodeMessage(code,
                (serverResponseMessage)
                    =>
                {
                    callback(serverResponseMessage.Successful
                        ? UserServiceResult.SUCCESS
                        : GetResult(serverResponseMessage.Code, serverResponseMessage.Message),
                        serverResponseMessage.Data == null ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<RedeemCodeResponseData>(serverResponseMessage.Data));
                });

            message.Send();
        }

        /**********************************************************************************************************/

        private static UserServiceResult GetResult(PhantomResponse response)
        {
            // A null response, status 0 and status 500 all count as CONNECTION_FAILED, while other
            // 5xx codes fall through to UNKNOWN_ERROR in this overload.
            if (response == null || response.StatusCode == 500 || response.StatusCode == 0)
            {
                return UserServiceResult.CONNECTION_FAILED;
            }
            else if (response.StatusCode == 200)
            {
                return UserServiceResult.SUCCESS;
            }
            else if (response.StatusCode == 400 || response.StatusCode == 404)
            {
                // For 400 and 404 the JSON body's resultCode is cast directly to the enum, so
                // server codes must match UserServiceResult's underlying values, e.g. resultCode 3
                // becomes (UserServiceResult)3. A body without resultCode falls through to
                // UNKNOWN_ERROR.
                Hashtable responseDict = MiniJsonExtensions.hashtableFromJson(response.DataAsText);
 
                if (responseDict != null && responseDict.ContainsKey("resultCode"))
                {
                    // resultCode must be an integer string, because int.Parse throws otherwise.
                    int returnCode = int.Parse(responseDict["resultCode"].ToString());
                    return (UserServiceResult)returnCode; 
                }
            }
            else if (response.StatusCode == 401)
            {
                return UserServiceResult.AUTHENTICATION_FAILED;
            }

            // Every other status, such as 403, ends here.
            return UserServiceResult.UNKNOWN_ERROR;
        }

        private static UserServiceResult GetResult(int responseCode, string message)
        {
            // This overload is broader than the HTTP one: any code of 500 or above, 0, and 408 map
            // to CONNECTION_FAILED, and the whole 2xx range counts as SUCCESS.
            if (responseCode >= 500 || responseCode == 0 || responseCode == 408)
            {
                return UserServiceResult.CONNECTION_FAILED;
            }
            else if (responseCode >= 200 && responseCode < 300)
            {
                return UserServiceResult.SUCCESS;
            }
            else if (responseCode == 400 || responseCode == 404)
            {
                // Here the reply's message text names the enum member. Enum.TryParse is
                // case-sensitive by default and accepts a numeric string as a cast value; a text
                // that names no member is an unknown error.
                UserServiceResult result;
                return Enum.TryParse(message, out result) ? result : UserServiceResult.UNKNOWN_ERROR;
            }

            return UserServiceResult.UNKNOWN_ERROR;
        }
    }
}
