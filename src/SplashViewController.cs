/*
 * Runs the launch sequence: splash logos cycle on a timer while a parallel coroutine loads the
 * additive General scene, fetches the services URL, signs in, waits for user information and the
 * purchase manager, and finally loads Menu. The two coroutines meet through currentSplash, which
 * the sign-in path polls so the menu never appears before the last splash. Connection failures
 * restart _Authenticate through authenticateCoroutine, which is killed first so only one run is
 * active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using MEC;
using Fabric.Crashlytics;
using GooglePlayGames;

public class SplashViewController : MonoBehaviour
{
    private const float RETRY_DELAY = 2;

    public TransitionObserver[] splashes;

    private bool gotServicesUrl;
    private CoroutineHandle authenticateCoroutine;

    private int currentSplash;

    void Start()
    {
        Application.targetFrameRate = 60;
        Input.multiTouchEnabled = false;
        Timing.RunCoroutine(_LoadGeneralScene());
        Timing.RunCoroutine(_ShowSplashes());

        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.Activate();

        // Silent Play Games sign-in; its result is not used by anything here.
        PlayGamesPlatform.Instance.Authenticate((bool success) =>
        {
        }, silent: true);
    }
    IEnumerator<float> _LoadGeneralScene()
    {
        // If resources are already ready the General scene is treated as loaded and sign-in starts
        // at once.
        if (Singleton<ResourcesController>.HasInstance() && Singleton<ResourcesController>.Instance.IsReady())
        {
            OnGeneralSceneLoaded();
        }
        else
        {
            while (!Singleton<ResourcesController>.HasInstance() || !Singleton<ResourcesController>.Instance.IsReady())
                yield return 0;

            // The handler is attached before LoadScene so the load event cannot be missed; it
            // filters by scene name.
            SceneManager.sceneLoaded += (x, y) =>
            {
                if (x.name == "General")
                {
                    OnGeneralSceneLoaded();
                }
            };

            SceneManager.LoadScene("General", LoadSceneMode.Additive);
        }
    }

    private void OnGeneralSceneLoaded()
    {
        authenticateCoroutine = Timing.RunCoroutine(_Authenticate());
    }

    private IEnumerator<float> _Authenticate()
    {
        FetchServicesUrl();

        while (!gotServicesUrl)
            yield return 0;

        if (Singleton<Phantom.PhantomManager>.Instance.HasPhantomCookie)
        {
            OnAuthenticated();
        }
        else
        {
            AuthenticateController.Authenticate(OnAuthenticated); // Proceed only if authentication succeeds
        }

        // Each wait below is a polling gate; the order means purchases initialize only after user
        // information is ready.
        while (!Singleton<InformationController>.Instance.Initialized)
            yield return 0;

        Singleton<PurchaseManager>.Instance.Initialize();

        while (!Singleton<PurchaseManager>.Instance.Initialized)
            yield return 0;

        // Holds the menu until the splash coroutine has stepped past the last logo.
        while (currentSplash < splashes.Length)
            yield return 0;

        // register user id in Crashlytics
        Crashlytics.SetUserIdentifier(Singleton<InformationController>.Instance.UserInfo.accountInfo.userId.ToString());

        SceneManager.LoadScene("Menu");
    }

    private IEnumerator<float> _ShowSplashes()
    {
        while (true)
        {
            yield return Timing.WaitForSeconds(1f);

            // Example with three splashes: after 1, 2 and 3 seconds currentSplash becomes 1, 2, 3;
            // the third step breaks without switching, leaving currentSplash equal to the length
            // that _Authenticate waits for.
            if (++currentSplash >= splashes.Length)
                break;

            splashes[currentSplash - 1].Close();
            splashes[currentSplash].Open();
        }
    }

    private void OnAuthenticated()
    {        
        Phantom.UserService.GetSocketURL((UserServiceResult result, string url) =>
        {
            if (result == UserServiceResult.OK)
            {
                Singleton<WebSocketEventManager>.Instance.Initialize(url);
            }
            else if (result == UserServiceResult.AUTHENTICATION_FAILED)
            {
                Debug.Log("Authentication failed");
                Singleton<Phantom.PhantomManager>.Instance.Logout();
                // The current run is killed before a fresh one starts, after logout, from the
                // services URL fetch.
                Timing.KillCoroutines(authenticateCoroutine);
                authenticateCoroutine = Timing.RunCoroutine(_Authenticate());
            }
            else
            {
                Singleton<AlertViewController>.Instance.ShowLocalized(LocKey.ERROR_CONNECTION_FAILED, AlertButton.Retry(() =>
                {
                    Timing.KillCoroutines(authenticateCoroutine);
                    authenticateCoroutine = Timing.RunCoroutine(_Authenticate());
                }));
            }
        });
    }

    private void FetchServicesUrl()
    {
        Phantom.BalancerService.GetServicesUrl("11", (urlResult, servicesUrl) =>
        {
            if (urlResult == BalancerServiceResult.OK)
            {
                // Initialize Phantom services
                Phantom.PhantomServices.Init(servicesUrl);

                gotServicesUrl = true;
            }
            else if (urlResult == BalancerServiceResult.NO_SERVER_FOUND)
            {
                // On NO_SERVER_FOUND gotServicesUrl stays false, so _Authenticate keeps waiting
                // while the player is sent to the store page and the app quits.
                Singleton<AlertViewController>.Instance.ShowLocalized(LocKey.SPLASH_ERROR_NEED_UPDATE, AlertButton.Ok(() =>
                {
                    Application.OpenURL("https://play.google.com/store/apps/details?id=com.telbera.messichampionshipcards");
                    Application.Quit();
                }));
            }
            else
            {
                Singleton<AlertViewController>.Instance.ShowLocalized(LocKey.SPLASH_ERROR_LOADING_GAME_SETTINGS, AlertButton.Retry(() =>
                {
                    // Invoke looks the method up by name, so renaming FetchServicesUrl breaks this
                    // retry.
                    Invoke("FetchServicesUrl", RETRY_DELAY);
                }));
            }
        });
    }
}
