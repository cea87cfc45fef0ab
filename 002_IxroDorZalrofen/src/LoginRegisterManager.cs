/*
 * Runs a login, account-creation and password-reset flow for a Unity UI by posting form data to a
 * sign-in server through UnityWebRequest coroutines and showing the outcome through UI states. The
 * public On... methods act as UI event handlers: they clear field highlighting and input text,
 * pick the login or register screen under a shared root screen, and start a coroutine that posts
 * the form. Each coroutine sorts the reply into a network error, a 400 carrying a JSON list of
 * field errors, any other status from 400 up, or success. A successful login stores the user id
 * under the PlayerPrefs key "user", which Awake reads on the next start and OnLogout deletes.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace IxroDor.Zalrofen
{
	public class LoginRegisterManager : MonoBehaviour
	{
		/// <summary>
		/// Parent of both the login and register screens; OnLogin and OnRegister activate one of
		/// the two and deactivate the other before making this root visible.
		/// </summary>
		public GameObject RootUIScreen;
		public GameObject LoginUIScreen;
		public GameObject RegisterUIScreen;

		public GameObject LoginEmailAdressUIField;
		public GameObject LoginPasswordAdressUIField;
		public GameObject EmailLabelUIField;
		public GameObject PasswordLabelUIField;

		public GameObject CreateAccount_EmailAdressUIField;
		public GameObject CreateAccount_PasswordAdressUIField;

		public GameObject CreateAccount_EmailLabelUIField;
		public GameObject CreateAccount_PasswordLabelUIField;

		public GameObject CreateAccount_EulaToggle;
		public GameObject CreateAccount_CreateButton;

		/// <summary>
		/// Filled only by a successful login in SubmitLoginToServer; until then it stays null, and
		/// it is neither shown in the inspector nor saved with the scene.
		/// </summary>
		[HideInInspector]
		[NonSerialized]
		public LoginResultJson LoginResultData;

		/// <summary>
		/// Shape of the user object in the login reply; JsonUtility matches fields by name, so
		/// these names must match the server's JSON keys exactly.
		/// </summary>
		[Serializable]
		public class UserJson
		{
			public string id;
			public string email;
			public string first_name;
			public string last_name;
			public string profession;
			public string profession_status;
			public string country;
			public string hospital;
		}

		[Serializable]
		public class LoginResultJson
		{
			public string access_token;
			public long user_id;
			public UserJson user;
		}

		[Serializable]
		public class ErrorResultJson
		{
			public string message;
			public int code;
		}

		/// <summary>
		/// Body of a 400 reply, an object whose errors array holds one message and code per problem
		/// found by the server.
		/// </summary>
		[Serializable]
		public class ErrorsResultJson
		{
			public ErrorResultJson[] errors;
		}

		public GameObject LoginButton;
		public GameObject LoggedInUI;
		public GameObject NeedLoginUI;

		public MessageBox MessageBoxRef;
		
		public GameObject ResetPassword_RootScreen;
		public GameObject ResetPassword_StateManager;
		public GameObject ResetPassword_EnterEmail;
		public GameObject ResetPassword_Waiting;
		public GameObject ResetPassword_AllDone;
		public GameObject ResetPassword_AllDoneEmail;
		public GameObject ResetPassword_EmailField;
		public GameObject ResetPassword_EmailLabelField;
		public GameObject ResetPassword_SubmitResetButton;

		public GameObject AppVersionText;

		/// <summary>
		/// Base address for every request; each coroutine appends an endpoint path that starts with
		/// a slash.
		/// </summary>
		public string SignInServerAddress = "https://live.trainingportal.example";

		void Awake()
		{
			// GetString returns an empty string when the key is missing, so only a stored user id
			// switches the menus to their logged-in states.
			if(!string.IsNullOrEmpty(PlayerPrefs.GetString("user")))
			{
				LoggedInUI.GetComponent<UIFramework.UIStateManager>().SetActiveStateIfNotActive("Visible");
				NeedLoginUI.GetComponent<UIFramework.UIStateManager>().SetActiveStateIfNotActive("Hidden");
			}
			
			AppVersionText.GetComponent<UIFramework.UIText>().GetActiveState().Text.Value = "v" + Application.version + " by NORTHWIND LABS™";
		}

		void ShowDialog(string title, string text)
		{
			MessageBoxRef.Show(title, text);
		}

		private void ShowPasswordResetDialog(string email)
		{
			MessageBoxRef.Show("Password Reset", string.Format("We have sent an email to {0} with the password reset link", email));
		}

		public void OnAgreedToEula()
		{
			CreateAccount_EulaToggle.GetComponent<Toggle>().isOn = true;

			OnEulaToggleChanged(true);
		}

		public void OnEulaToggleChanged(bool isOn)
		{
			// Reads the toggle itself rather than the isOn argument, so the result is the same
			// whether a toggle event or OnAgreedToEula calls this.
			if (CreateAccount_EulaToggle.GetComponent<Toggle>().isOn)
			{
				CreateAccount_CreateButton.GetComponent<UIFramework.UITransitionManager>().TransitionTo("Normal");
			}
			else
			{
				CreateAccount_CreateButton.GetComponent<UIFramework.UITransitionManager>().TransitionTo("Disabled");
			}
		}

		/// <summary>
		/// Normal state gives the input white tints and a background image at alpha 0.2; error
		/// state uses an orange tint at alpha 0.6 and puts the trimmed message in the label.
		/// errorMsg is read only in the error branch, so callers that reset a field can pass an
		/// empty string or null.
		/// </summary>
		private void SetStateOfUIField(GameObject inputField, GameObject labelField, string errorMsg, bool isNormalState)
		{
			ColorBlock block = inputField.GetComponent<InputField>().colors;
			float imageAlpha = 0.2f;
			if(isNormalState)
			{			
				labelField.GetComponent<UIFramework.UIStateManager>().SetActiveStateIfNotActive("Normal");

				Color c = new Color(1.0f, 1.0f, 1.0f, 1.0f);
				block.normalColor = c;
				block.highlightedColor = c;
				block.pressedColor = c;
			}
			else
			{
				imageAlpha = 0.6f;
				labelField.GetComponent<UIFramework.UIStateManager>().SetActiveStateIfNotActive("Error");
				labelField.GetComponent<UIFramework.UIText>().GetActiveState().Text.Value = GetErrorString(errorMsg);

				Color c = new Color(243.0f / 255.0f, 117.0f / 255.0f, 44.0f / 255.0f, 1.0f);
				block.normalColor = c;
				block.highlightedColor = c;
				block.pressedColor = c;
			}

			inputField.GetComponent<InputField>().colors = block;
			// The background image takes the RGB of the tint just chosen, with the alpha set
			// above.
			inputField.GetComponent<Image>().color = new Color(block.normalColor.r, block.normalColor.g, block.normalColor.b, imageAlpha);
		}

		/// <summary>
		/// These four handlers clear a field's error look as soon as the user edits it.
		/// </summary>
		public void OnStartedTypingAtEmail()
		{
			SetStateOfUIField(LoginEmailAdressUIField, EmailLabelUIField, string.Empty, true);
		}

		public void OnStartedTypingAtPassword()
		{
			SetStateOfUIField(LoginPasswordAdressUIField, PasswordLabelUIField, string.Empty, true);
		}

		public void OnStartedTypingAtEmail_CreateAccount()
		{
			SetStateOfUIField(CreateAccount_EmailAdressUIField, CreateAccount_EmailLabelUIField, string.Empty, true);
		}

		public void OnStartedTypingAtPassword_CreateAccount()
		{
			SetStateOfUIField(CreateAccount_PasswordAdressUIField, CreateAccount_PasswordLabelUIField, string.Empty, true);
		}

		public void OnLogout()
		{
			PlayerPrefs.DeleteKey("user");
			PlayerPrefs.Save();

			StartCoroutine(PhaseOutLoggedInAndShowCreateAccountAndLogin());
		}

		private IEnumerator PhaseOutLoggedInAndShowCreateAccountAndLogin()
		{
			LoggedInUI.GetComponent<UIFramework.UITransitionManager>().TransitionTo("Hiding");
			// Lets the hiding transition of the logged-in UI play for 0.3 s before the need-login
			// UI starts to appear.
			yield return new WaitForSeconds(0.3f);

			NeedLoginUI.GetComponent<UIFramework.UITransitionManager>().TransitionTo("Visible");
		}

		/// <summary>
		/// Opens the root screen with an empty login form, clearing highlights and text left by an
		/// earlier attempt, and also puts the reset-password submit button back to Normal.
		/// </summary>
		public void OnLogin()
		{
			SetStateOfUIField(LoginEmailAdressUIField, EmailLabelUIField, string.Empty, true);
			SetStateOfUIField(LoginPasswordAdressUIField, PasswordLabelUIField, string.Empty, true);

			LoginEmailAdressUIField.GetComponent<InputField>().text = string.Empty;
			LoginPasswordAdressUIField.GetComponent<InputField>().text = string.Empty;

			LoginUIScreen.SetActive(true);
			RegisterUIScreen.SetActive(false);

			LoginButton.GetComponent<UIFramework.UIStateManager>().SetActiveStateIfNotActive("Normal");

			ResetPassword_SubmitResetButton.GetComponent<UIFramework.UIStateManager>().SetActiveStateIfNotActive("Normal");

			RootUIScreen.GetComponent<UIFramework.UITransitionManager>().TransitionTo("Visible");
		}

		public void OnRegister()
		{
			// The create button starts disabled with the EULA toggle off, so OnEulaToggleChanged
			// must enable it before an account can be submitted.
			CreateAccount_CreateButton.GetComponent<UIFramework.UIStateManager>().SetActiveStateIfNotActive("Disabled");
			CreateAccount_EulaToggle.GetComponent<Toggle>().isOn = false;

			SetStateOfUIField(CreateAccount_EmailAdressUIField, CreateAccount_EmailLabelUIField, string.Empty, true);
			SetStateOfUIField(CreateAccount_PasswordAdressUIField, CreateAccount_PasswordLabelUIField, string.Empty, true);

			CreateAccount_EmailAdressUIField.GetComponent<InputField>().text = string.Empty;
			CreateAccount_PasswordAdressUIField.GetComponent<InputField>().text = string.Empty;

			RegisterUIScreen.SetActive(true);
			LoginUIScreen.SetActive(false);

			RootUIScreen.GetComponent<UIFramework.UITransitionManager>().TransitionTo("Visible");
		}

		public void OnLoginScreenTryLogin()
		{
			// Clears highlights from the previous attempt so that only errors from this request
			// are shown.
			SetStateOfUIField(LoginEmailAdressUIField, EmailLabelUIField, string.Empty, true);
			SetStateOfUIField(LoginPasswordAdressUIField, PasswordLabelUIField, string.Empty, true);

			StartCoroutine(SubmitLoginToServer());
		}

		public void OnCreateAccountScreenTryCreateAccount()
		{
			SetStateOfUIField(CreateAccount_EmailAdressUIField, CreateAccount_EmailLabelUIField, string.Empty, true);
			SetStateOfUIField(CreateAccount_PasswordAdressUIField, CreateAccount_PasswordLabelUIField, string.Empty, true);

			StartCoroutine(SubmitCreateAccountToServer());
		}

		public void OnCloseLoginScreen()
		{
			RootUIScreen.GetComponent<UIFramework.UITransitionManager>().TransitionTo("Hiding");
		}

		/// <summary>
		/// Drops everything up to the first colon plus the one character after it. For example,
		/// "email: is invalid" has its colon at index 5, so the result is the substring from index
		/// 7, "is invalid". Text without a colon is returned unchanged.
		/// </summary>
		private string GetErrorString(string text)
		{
			int found = text.IndexOf(':');
			if(found != -1)
			{
				return text.Substring(found + 2);
			}

			return text;
		}

		public void OnResetPassword()
		{
			ResetPassword_RootScreen.GetComponent<UIFramework.UITransitionManager>().TransitionTo("Visible");
			ResetPassword_StateManager.GetComponent<UIFramework.UIStateManager>().SetActiveState("Reset", true, true);
			SetStateOfUIField(ResetPassword_EmailField, ResetPassword_EmailLabelField, null, true);
			ResetPassword_SubmitResetButton.GetComponent<UIFramework.UIStateManager>().SetActiveStateIfNotActive("Normal");
			ResetPassword_EmailField.GetComponent<InputField>().text = string.Empty;
		}

		public void OnSubmitResetPasswordButton()
		{
			ResetPassword_StateManager.GetComponent<UIFramework.UITransitionManager>().TransitionTo("Waiting");
			StartCoroutine(SubmitResetPassword());

			// The coroutine reads the email field before its first yield, and this line fills the
			// "Done" text from the same field right away, so both use the address as typed at
			// submit time.
			ResetPassword_AllDoneEmail.GetComponent<UIFramework.UIText>().GetActiveState().Text.Value = string.Format("We sent an email to {0}. You can reset your password with the link provided.", ResetPassword_EmailField.GetComponent<InputField>().text);
		}

		private IEnumerator SubmitResetPassword()
		{
			WWWForm form = new WWWForm();

			form.AddField("email", ResetPassword_EmailField.GetComponent<InputField>().text);

			UnityWebRequest www = UnityWebRequest.Post(SignInServerAddress + "/api/user/password/reset", form);

			// Keeps the Waiting state on screen for at least 0.6 s before the request is sent.
			yield return new WaitForSeconds(0.6f);

			yield return www.Send();

			if (www.isNetworkError)
			{
				ShowDialog("Connection Error", "Check your internet connection and try again");
				
				ResetPassword_StateManager.GetComponent<UIFramework.UITransitionManager>().TransitionTo("Reset");
				ResetPassword_SubmitResetButton.GetComponent<UIFramework.UIStateManager>().SetActiveStateIfNotActive("Normal");
			}
			else if (www.responseCode == 400)
			{
				// Every message is put on the email field, so when there are several errors the
				// label ends up showing the last one.
				ErrorsResultJson result = JsonUtility.FromJson<ErrorsResultJson>(www.downloadHandler.text);
				for (int i = 0; i < result.errors.Length; ++i)
				{
					Debug.Log(result.errors[i].message);

					SetStateOfUIField(ResetPassword_EmailField, ResetPassword_EmailLabelField, result.errors[i].message, false);
				}

				ResetPassword_StateManager.GetComponent<UIFramework.UITransitionManager>().TransitionTo("Reset");
				ResetPassword_SubmitResetButton.GetComponent<UIFramework.UIStateManager>().SetActiveStateIfNotActive("Normal");
				ResetPassword_SubmitResetButton.GetComponent<UIFramework.UIStateManager>().SetActiveStateIfNotActive("Normal");
			}
			else if (www.responseCode >= 400)
			{
				// Any status of 400 or higher other than 400 itself, for example 404 or 500, is
				// treated as a server failure and returns the form to its Reset state.
				ShowDialog("Server Error", "The server could not handle the request, try again later");

				ResetPassword_StateManager.GetComponent<UIFramework.UITransitionManager>().TransitionTo("Reset");
				ResetPassword_SubmitResetButton.GetComponent<UIFramework.UIStateManager>().SetActiveStateIfNotActive("Normal");
			}
			else
			{
				// Every status below 400 counts as success and moves the state manager to Done.
				ResetPassword_StateManager.GetComponent<UIFramework.UITransitionManager>().TransitionTo("Done");
			}

			www.Dispose();
		}

		private IEnumerator SubmitLoginToServer()
		{
			WWWForm form = new WWWForm();

			form.AddField("email", LoginEmailAdressUIField.GetComponent<InputField>().text);
			form.AddField("password", LoginPasswordAdressUIField.GetComponent<InputField>().text);

			UnityWebRequest www = UnityWebRequest.Post(SignInServerAddress + "/bff/ixrodor/user/login", form);

			yield return www.Send();

			// Records the outcome so that the final UI change can be made after the request is
			// disposed.
			bool loginSuccessful = false;

			if (www.isNetworkError)
			{
				ShowDialog("Connection Error", "Check your internet connection and try again");
			}
			else if(www.responseCode == 400)
			{
				ErrorsResultJson result = JsonUtility.FromJson<ErrorsResultJson>(www.downloadHandler.text);
				for(int i = 0; i < result.errors.Length; ++i)
				{
					Debug.Log(result.errors[i].message);

					// Contains is case-sensitive. "password too short" goes to the password field,
					// while "Password too short" or any other message goes to the email field.
					if(result.errors[i].message.Contains("password"))
					{
						SetStateOfUIField(LoginPasswordAdressUIField, PasswordLabelUIField, result.errors[i].message, false);
					}
					else
					{
						SetStateOfUIField(LoginEmailAdressUIField, EmailLabelUIField, result.errors[i].message, false);
					}
				}
			}
			else if (www.responseCode >= 400)
			{
				ShowDialog("Server Error", "The server could not handle the request, try again later");
			}
			else
			{
				LoginResultData = JsonUtility.FromJson<LoginResultJson>(www.downloadHandler.text);

				Debug.Log("Login succesfull");
				// Stores the id under the same key that Awake checks and OnLogout deletes, so the
				// session lasts across app restarts.
				PlayerPrefs.SetString("user", LoginResultData.user_id.ToString());
				PlayerPrefs.Save();

				RootUIScreen.GetComponent<UIFramework.UITransitionManager>().TransitionTo("Hiding");
				loginSuccessful = true;
			}

			www.Dispose();

			if (loginSuccessful)
			{
				LoggedInUI.GetComponent<UIFramework.UIStateManager>().SetActiveStateIfNotActive("Visible");
				NeedLoginUI.GetComponent<UIFramework.UIStateManager>().SetActiveStateIfNotActive("Hidden");
			}
			else
			{
				// After any failure, the login button goes back to Normal so the user can try
				// again.
				LoginButton.GetComponent<UIFramework.UITransitionManager>().TransitionTo("Normal");
			}
		}

		/// <summary>
		/// Waits 0.6 s, then plays the Visible transition on the logged-in UI.
		/// </summary>
		private IEnumerator ShowDelayLoggedInButtons()
		{
			yield return new WaitForSeconds(0.6f);

			LoggedInUI.GetComponent<UIFramework.UITransitionManager>().TransitionTo("Visible");
		}

		/// <summary>
		/// Uses the same reply handling as login, but success only hides the root screen: nothing
		/// is parsed or stored in PlayerPrefs, so the user stays logged out until logging in.
		/// </summary>
		private IEnumerator SubmitCreateAccountToServer()
		{
			WWWForm form = new WWWForm();

			form.AddField("email", CreateAccount_EmailAdressUIField.GetComponent<InputField>().text);
			form.AddField("password", CreateAccount_PasswordAdressUIField.GetComponent<InputField>().text);

			UnityWebRequest www = UnityWebRequest.Post(SignInServerAddress + "/api/v3/users", form);

			yield return www.Send();

			bool loginSuccessful = false;

			if (www.isNetworkError)
			{
				ShowDialog("Connection Error", "Check your internet connection and try again");
			}
			else if (www.responseCode == 400)
			{
				ErrorsResultJson result = JsonUtility.FromJson<ErrorsResultJson>(www.downloadHandler.text);
				for (int i = 0; i < result.errors.Length; ++i)
				{
					Debug.Log(result.errors[i].message);

					if (result.errors[i].message.Contains("password"))
					{
						SetStateOfUIField(CreateAccount_PasswordAdressUIField, CreateAccount_PasswordLabelUIField, result.errors[i].message, false);
					}
					else
					{
						SetStateOfUIField(CreateAccount_EmailAdressUIField, CreateAccount_EmailLabelUIField, result.errors[i].message, false);
					}
				}
			}
			else if (www.responseCode >= 400)
			{
				ShowDialog("Server Error", "The server could not handle the request, try again later");
			}
			else
			{
				RootUIScreen.GetComponent<UIFramework.UITransitionManager>().TransitionTo("Hiding");
				loginSuccessful = true;
			}

			www.Dispose();

			// After any failure, the create button goes back to Normal so the form can be sent
			// again.
			if (!loginSuccessful)
			{
				CreateAccount_CreateButton.GetComponent<UIFramework.UITransitionManager>().TransitionTo("Normal");
			}
		}
	}
}
