/*
 * Test scene that maps four buttons, found by object name, to account actions and shows the
 * outcome in a TextMesh. Update polls each button every frame. Log in, log out and synchronize go
 * to Account with success and error callbacks that refresh the status text. Clear data only resets
 * the locally stored session key and backend account id.
 */
using Cyvibex.Common;
using Cyvibex.Handlers;
using Cyvibex.Models;
using static Cyvibex.Net.Backend;
using System;
using UnityEngine;

public class TestAccountScene : MonoBehaviour
{

    ButtonS loginButtonScript;
    ButtonS logoutButtonScript;
    ButtonS syncButtonScript;
    ButtonS clearDataButtonScript;

    Account account;


    // Start is called before the first frame update
    void Start()
    {
        // Find returns null when no object has this name, and GetComponent then throws, so all
        // four objects must exist in the scene.
        loginButtonScript =  GameObject.Find("LogIn").GetComponent<ButtonS>();
        logoutButtonScript =  GameObject.Find("LogOut").GetComponent<ButtonS>();
        syncButtonScript =  GameObject.Find("Synchronize").GetComponent<ButtonS>();
        clearDataButtonScript = GameObject.Find("ClearData").GetComponent<ButtonS>();

        account = Account.Current;

        UpdateStatus();
    }

    // Update is called once per frame
    void Update()
    {
        if (loginButtonScript != null && loginButtonScript.IsUpCheckOnce)
        {
            Debug.Log("Log in button pressed.");
            account.LogIn(
                delegate() {
                    Debug.Log("Logged in.");
                    UpdateStatus();
                },
                delegate(int errorCode, string errorMessage) {
                    // The login error callback refreshes the status from stored state instead of
                    // showing errorMessage.
                    Debug.LogWarning("Some error occurred while trying to log in.");
                    UpdateStatus();
                }
            );
        }

        if (logoutButtonScript != null && logoutButtonScript.IsUpCheckOnce)
        {
            Debug.Log("Log out button pressed.");

            // Log out is only requested when a session key is stored locally; otherwise only a
            // warning is logged.
            if (string.IsNullOrEmpty(Settings.SessionKey))
            {
                Debug.LogWarning("No session key is saved locally, cannot log out.");
            }
            else
            {
                account.LogOut(
                    delegate() {
                        Debug.Log("Successfully logged out.");
                        UpdateStatus();
                    },
                    delegate(int errorCode, string errorMessage) {
                        UpdateStatus(errorMessage);
                        Debug.LogWarning($"Cannot log out, error message: “{errorMessage}”.");
                    }
                );
            }
        }

        if (syncButtonScript.IsUpCheckOnce)
        {
            account.Synchronize(
                delegate() {
                    Debug.Log("Account probably synchronized.");
                    UpdateStatus();
                },
                delegate(int errorCode, string errorMessage) {
                    Debug.LogWarning("Some error occurred while account sychronization.");
                    UpdateStatus(errorMessage);
                }
            );
        }

        if (clearDataButtonScript != null && clearDataButtonScript.IsUpCheckOnce)
        {
            Debug.Log("Clear data button pressed, clearing saved data from preferences.");
            
            // Clearing changes only local settings and makes no backend call, and the status shows
            // the fixed message rather than the cleared values.
            Settings.SessionKey = null;
            Settings.BackendAccountId = 0;
            UpdateStatus("Cleaned locally saved data.");
        }

    }

    void UpdateStatus() {
        UpdateStatus(null);
    }
    /// <summary>
    /// A null message builds the status from stored state, and any other message replaces it
    /// entirely. For example, no session key, Account.Current with backendId 0 and a stored id of
    /// 42 give Session key: NONE. followed by Backend account ID: 42.
    /// </summary>
    void UpdateStatus(string message_) {
        Account account_ = Account.Current;

        Debug.Log("Updating text status.");

        TextMesh statusText = GameObject.Find("StatusText").GetComponent<TextMesh>();

        string status;
        if (message_ == null) {

            if (string.IsNullOrEmpty(Settings.SessionKey))
                status = "Session key: NONE.";
            else
                status = $"Session key: “{Settings.SessionKey}”.";

            // The live account's id is used when it is positive, and the stored id only as a
            // fallback. If both are zero or less, no id line is added.
            if (account_ != null && account_.backendId > 0)
                status += $"\nBackend account ID: {Convert.ToString(account_.backendId)}";
            else if (Settings.BackendAccountId > 0)
                status += $"\nBackend account ID: {Convert.ToString(Settings.BackendAccountId)}";
        }
        else
        {
            status = message_;
        }

        statusText.text = status;
    }

}
