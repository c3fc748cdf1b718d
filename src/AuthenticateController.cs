/*
 * Signs the user in through a chain of asynchronous callbacks. Authenticate stores the completion
 * action and tries Google Play login, and a failed login falls back to guest registration. After a
 * successful login the Google Play id is sent to the server; if the server answers INVALID_DATA,
 * the account is registered with the stored social data instead. The platform and social data sit
 * in static fields shared by these steps, and OnAuth runs only when a step reports SUCCESS, while
 * other results show a localized alert.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using Phantom;
using Newtonsoft.Json.Linq;

public static class AuthenticateController
{
    /// <summary>
    /// Set on a successful social login and read by SocialNetworkAuthenticateCallback to choose
    /// which registration call to make.
    /// </summary>
    private static SocialPlatform platform;
    private static Hashtable socialNetworkData;

    /// <summary>
    /// Overwritten by each Authenticate call, so only the latest caller is notified.
    /// </summary>
    private static Action OnAuth;

    public static void Authenticate(Action onAuth)
    {
        OnAuth = onAuth;

        // Passing RegisterAsGuest as the error handler sends a failed Google Play login on to
        // guest registration instead of to an error alert.
        LoginWithGooglePlay(RegisterAsGuest);
    }

    private static void LoginWithGooglePlay(Action onAuthError)
    {
        SocialNetworkManager.LoginWithGooglePlay((success, data) =>
        {
            if (success)
            {
                platform = SocialPlatform.GOOGLE_PLAY;
                socialNetworkData = data;

                // make request
                UserService.AuthenticateWithGooglePlay(data["id"].ToString(), SocialNetworkAuthenticateCallback);
            }
            else
            {
                if (onAuthError != null)
                {
                    onAuthError();
                }
                else
                {
                    // Reached only when the caller passes no fallback.
                    ShowAuthenticationError(LocKey.AUTH_ERROR_GPLAY);
                }
            }
        });
    }

    private static void LoginWithGameCenter(Action onAuthError)
    {

    }

    private static void RegisterAsGuest()
    {
        UserService.RegisterAsGuest((result)=>
        {
            if (result == UserServiceResult.SUCCESS)
            {
                OnAuth();
            }
            else
            {
                // The Retry button runs guest registration again, and OnAuth waits until an
                // attempt succeeds.
                Singleton<AlertViewController>.Instance.ShowLocalized(result.GetLocKey(), new AlertButton()
                {
                    locKey = LocKey.RETRY,
                    callback = RegisterAsGuest
                });
            }
        });
    }

    static void SocialNetworkAuthenticateCallback(UserServiceResult result)
    {
        if (result == UserServiceResult.SUCCESS)
        {
            OnAuth();
        }
        else
        {
            // On INVALID_DATA the social data saved at login is used to register an account on the
            // same platform.
            if (result == UserServiceResult.INVALID_DATA)
            {
                switch (platform)
                {
                    case SocialPlatform.FACEBOOK:
                        UserService.RegisterWithFacebook(socialNetworkData["token"].ToString(), FBRegisterCallback);
                        break;
                    case SocialPlatform.GOOGLE_PLAY:
                        // Reads the id and name keys from the login data; the same id was used for
                        // the authentication attempt.
                        UserService.RegisterWithGooglePlay(socialNetworkData["id"].ToString(), socialNetworkData["name"].ToString(), GPGSRegisterCallback);
                        break;
                    case SocialPlatform.GAME_CENTER:
                        break;
                }
            }
            else
            {
                ShowAuthenticationError(result.GetLocKey());
            }
        }
    }

    static void FBRegisterCallback(UserServiceResult result)
    {
        AuthenticateCallback(result);
    }

    static void GPGSRegisterCallback(UserServiceResult result)
    {
        AuthenticateCallback(result);
    }

    static void GCRegisterCallback(UserServiceResult result)
    {
        AuthenticateCallback(result);
    }

    /// <summary>
    /// Shared by the registration callbacks: success completes sign-in, and any other result shows
    /// that result's localized message.
    /// </summary>
    static void AuthenticateCallback(UserServiceResult result)
    {
        if(result == UserServiceResult.SUCCESS)
        {
            OnAuth();
        }
        else
        {
            ShowAuthenticationError(result.GetLocKey());
        }
    }

    private static void ShowAuthenticationError(LocKey errorKey)
    {
        Singleton<AlertViewController>.Instance.ShowLocalized(errorKey, AlertButton.Ok(null));
    }
}
