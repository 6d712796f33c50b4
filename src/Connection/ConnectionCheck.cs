/*
 * Shared callbacks for finishing server calls: each runs an optional follow-up action and, by
 * default, unloads the loading screen through NavigationManager, with OnFailure first showing
 * errors through UIManager.
 */
using System;
using System.Collections.Generic;

namespace Connection
{
    public class ConnectionCheck
    {
        public static void OnSuccess(string sData, Action action, bool hideLoading = true)
        {
            if (action != null)
                action();

            if (hideLoading)
                Singleton<NavigationManager>.Instance.Unload(Singleton<NavigationManager>.Instance.Screens.LoadingScreen);
        }

        /// <summary>
        /// Shows one message per errors entry as its key plus its values joined by spaces, then
        /// each messages item, then message. A null fData shows the fixed text instead. The action
        /// runs before the loading screen is unloaded.
        /// </summary>
        public static void OnFailure(ErrorsDto fData, Action action = null, bool hideLoading = true)
        {
            if (fData != null)
            {
                if (fData.errors != null)
                {
                    foreach (KeyValuePair<string, string[]> par in fData.errors)
                    {
                        Singleton<UIManager>.Instance.ShowError(par.Key + " " + (par.Value != null ? string.Join(" ", par.Value) : ""));
                    }
                }

                if (fData.messages != null)
                {
                    foreach (var message in fData.messages)
                    {
                        Singleton<UIManager>.Instance.ShowError(message);
                    }
                }
                Singleton<UIManager>.Instance.ShowError(fData.message);
            }
            else if (fData == null)
            {
                Singleton<UIManager>.Instance.ShowError("Nepavyko prisijungti prie serverio");
            }

            if (action != null)
                action();
            if (hideLoading)
                Singleton<NavigationManager>.Instance.Unload(Singleton<NavigationManager>.Instance.Screens.LoadingScreen);
        }
    }
}
