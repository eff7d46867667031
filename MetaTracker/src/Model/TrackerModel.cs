/*
 * Keeps one process-wide model that signs users in against a local SQLite user database, stores
 * their links to the Withings, FatSecret and Fitbit services, and loads weight, food and exercise
 * data for data-bound views. The constructor reads the folder and file name from app settings and
 * opens the database before anything else runs. Login loads a Users row into CurrentUser. The
 * service properties, registration steps and DeleteService then edit that row and save it through
 * the DbLinq context. The fetch methods fill the three data collections, and BuildStatistics
 * merges them into weekly rows; change flags decide when cached data must be fetched again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using DbLinq.Data.Linq;
using NetLib;
using SQLLib;
using System.Collections.ObjectModel;
using System.Security;
using System.Windows;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.Collections;
using System.Configuration;
using System.Net;

namespace MetaTracker.Model
{
	/// <summary>
	/// State is raised through PropertyChanged with string property names, so a renamed property
	/// also needs its NotifyPropertyChanged strings updated or bound views stop refreshing.
	/// </summary>
	class TrackerModel : INotifyPropertyChanged
	{
		#region Delegates

		public delegate void UpdateBindingsEventHandler(object sender, EventArgs e);

		#endregion Delegates

		#region Constructor

		/// <summary>
		/// A second construction throws, so code must reach the model through SingletonInstance
		/// after the first instance exists; the database is ready once this returns.
		/// </summary>
		internal TrackerModel()
		{
			if (SingletonInstance == null)
			{
				SingletonInstance = this;
			}
			else
			{
				// This is a singleton class. To access it, use
				//	TrackerModel.SingletonInstance

				throw new AccessViolationException("The TrackerModel class is a singleton, and a second instances cannot be instantiated");
			}

			#region Database Folderload
			// A trailing backslash is added so the folder and file name can be joined by plain
			// concatenation, e.g. "Data" becomes "Data\"; an empty or missing setting is left as
			// is and the file name is used alone.
			_databaseFolder = ConfigurationManager.AppSettings["Database Folder"];
			if (!string.IsNullOrEmpty(_databaseFolder) && _databaseFolder.Last() != '\\')
			{
				_databaseFolder += '\\';
			}
			_userDatabaseFile = ConfigurationManager.AppSettings["User Database Name"];
			#endregion
			#region Database Setup

			// The bool result is not examined here; if the connect step fails, udc stays null and
			// later queries or saves will fail on it.
			SetupUsersDatabase();

			#endregion
		}

		/// <summary>
		/// Clearing the static reference on finalization lets a later constructor call succeed
		/// instead of throwing.
		/// </summary>
		~TrackerModel()
		{
			SingletonInstance = null;
		}
		#endregion constructor

		#region database variables
		readonly string _databaseFolder;
		readonly string _userDatabaseFile;
		/// <summary>
		/// Used both as the suffix of the executor connect command and as the connection Password,
		/// so both opens of the file use the same value.
		/// </summary>
		private const string UserDatabaseKey = "YOUR_DATABASE_KEY";
		SQLiteExecutor Users;
		SQLiteExecutor Data;
		/// <summary>
		/// Every edit to CurrentUser is saved through this context's SubmitChanges; the Users row
		/// it returns is tracked by it.
		/// </summary>
		UsersDataContext udc;
		#endregion database variables
		#region Setup

		/// <summary>
		/// Setup the User database.  If not, create a new.
		/// </summary>
		private bool SetupUsersDatabase()
		{
			// Existence is checked before connecting, since after the connect step the file can no
			// longer show whether the schema is missing.
			bool newFile = false;

			// If the database file doesn't exist, we will create it
			if (!File.Exists(_databaseFolder + _userDatabaseFile))
			{
				newFile = true;
			}

			bool error = false;
			Users = new SQLiteExecutor();
			Users.ExecuteCommand(string.Format("!CONNECT {0}{1}:{2}",
				DatabaseFolder, UserDatabaseFile, UserDatabaseKey), out error);
			if (error) { return false; }

			StringBuilder sb1;
			// The Users table is created only for a new file, so an existing file is assumed to
			// already hold this schema.
			if (newFile)
			{
				sb1 = new StringBuilder();
				sb1.AppendLine(" CREATE TABLE Users");
				sb1.AppendLine(" (");
				sb1.AppendLine("  UserID                INTEGER         PRIMARY KEY AUTOINCREMENT,");
				sb1.AppendLine("  UserName              varchar(50)     UNIQUE,");
				sb1.AppendLine("  PasswordHash          char(20)        NOT NULL,");
				sb1.AppendLine("  WithingsUserID        varchar(50)     ,");
				sb1.AppendLine("  WithingsPublicKey     varchar(50)     ,");
				sb1.AppendLine("  FatSecretOauthToken   varchar(50)     ,");
				sb1.AppendLine("  FatSecretOauthSecret  varchar(50)     ,");
				sb1.AppendLine("  FitbitOauthToken      varchar(50)     ,");
				sb1.AppendLine("  FitibtOauthSecret     varchar(50)     ,");
				sb1.AppendLine("  WeightService         varchar(50)     DEFAULT( 'None' ),");
				sb1.AppendLine("  FoodIntakeService     varchar(50)     DEFAULT( 'None' ),");
				sb1.AppendLine("  ExerciseService       varchar(50)     DEFAULT( 'None' )");
				sb1.AppendLine(" );");

				Users.ExecuteCommand(sb1.ToString(), out error);
			}
			// The executor is closed before the DbLinq connection opens the same file, so only the
			// context stays in use afterwards.
			Users.ExecuteCommand("!close", out error);

			// The DbLinqProvider entry selects the SQLite provider for the context, and the same
			// path and key as the connect command are used.
			SQLiteConnection con = new SQLiteConnection(@"DbLinqProvider=Sqlite; " +
				String.Format(@"Data Source={0}{1};Password={2};",
							  DatabaseFolder, UserDatabaseFile, UserDatabaseKey));

			udc = new UsersDataContext(con);

			return true;
		}

		[Obsolete("Apparently, this no longer works due to API changes. Register with Public Key instead.")]
		internal bool RegisterWithings(string withingsUser, SecureString withingsPassword)
		{
			List<WithingsAccountUsers> accountUsers;
			// The password is copied out of the SecureString through a BSTR that the finally block
			// frees even when the copy throws.
			IntPtr bstrpassword = Marshal.SecureStringToBSTR(withingsPassword);
			string password;
			try { password = Marshal.PtrToStringBSTR(bstrpassword); }
			finally { Marshal.FreeBSTR(bstrpassword); }
			accountUsers = WithingsFetcher.FetchWithingsAccountUserList(withingsUser, password);
			// Zero users means the login was rejected and returns false; exactly one is stored and
			// saved; more than one throws.
			switch (accountUsers.Count)
			{
				case 0:
					// Failure due withings password being wrong
					return false;
				case 1:
					CurrentUser.WithingsPublicKey = accountUsers[0].publickey;
					CurrentUser.WithingsUserID = accountUsers[0].id.ToString();
					udc.SubmitChanges();
					NotifyPropertyChanged("HasWithings");
					return true;
				default:
					throw new NotImplementedException("MultipleUsers are not supported");
			}
		}

		/// <summary>
		/// Returns the check result as given: false or null leave the user unchanged, and only true
		/// stores the ID and key and saves them.
		/// </summary>
		internal bool? RegisterWithingsWithPublicKey(string withingsUserID, string withingsPublicKey)
		{
			var response = WithingsFetcher.ConfirmWithingsUserExists(withingsUserID, withingsPublicKey);
			if (response != true)
			{
				return response;
			}
			CurrentUser.WithingsPublicKey = withingsPublicKey;
			CurrentUser.WithingsUserID = withingsUserID;
			udc.SubmitChanges();
			NotifyPropertyChanged("HasWithings");
			// Linking Withings can change what the weight and statistics views show, so those
			// bindings are refreshed too.
			NotifyPropertyChanged("UserHasWeight");
			NotifyPropertyChanged("UserHasStatistics");
			return response;
		}
		/// <summary>
		/// Request token and secret held between the two FatSecret registration steps; they live
		/// only in this instance and are never saved to the database.
		/// </summary>
		string FatSecretOAuthRequestToken;
		string FatSecretOAuthRequestTokenSecret;
		/// <summary>
		/// First step of the FatSecret link: element 0 of the fetcher result is the URL returned to
		/// the caller, elements 1 and 2 are kept for RegisterFatSecret_GetAccessToken.
		/// </summary>
		internal string RegisterFatSecret_GetRequestURL()
		{
			string[] requestCredentials = NetLib.FatSecretFetcher.NewUserRequestToken();
			FatSecretOAuthRequestToken = requestCredentials[1];
			FatSecretOAuthRequestTokenSecret = requestCredentials[2];
			return requestCredentials[0];
		}
		internal bool RegisterFatSecret_GetAccessToken(string validation)
		{
			// Returns false if the first step has not run in this session.
			if (FatSecretOAuthRequestToken == null || FatSecretOAuthRequestTokenSecret == null)
			{
				return false;
			}
			var response = NetLib.FatSecretFetcher.NewUserAccessToken(FatSecretOAuthRequestToken, FatSecretOAuthRequestTokenSecret, validation);
			if (response == null)
			{
				return false;
			}
			// The response is split on '&' and each of the first two parts keeps its text after
			// the first '=', e.g. "a=1&b=2" yields "1" as token and "2" as secret.
			string[] got = response.Split('&');
			// Get Token			[0]
			CurrentUser.FatSecretOauthToken = got[0].Split('=')[1];
			// Get Token Secret		[1]
			CurrentUser.FatSecretOauthSecret = got[1].Split('=')[1];
			udc.SubmitChanges();
			NotifyPropertyChanged("HasFatSecret");
			return true;
		}
		/// <summary>
		/// Fitbit request credentials kept between RegisterFitbit_GetRequestURL and
		/// RegisterFitbit_GetAccessToken, in the same way as the FatSecret pair.
		/// </summary>
		string FitbitOAuthRequestToken;
		string FitbitOAuthRequestTokenSecret;
		/// <summary>
		/// The dictionary must hold the oauth_token, oauth_token_secret and OAuthRequestURL keys; a
		/// missing key throws KeyNotFoundException.
		/// </summary>
		internal string RegisterFitbit_GetRequestURL()
		{
			Dictionary<string, string> userCredentials = NetLib.FitbitFetcher.GetRequestCredentials();
			FitbitOAuthRequestToken = userCredentials["oauth_token"];
			FitbitOAuthRequestTokenSecret = userCredentials["oauth_token_secret"];
			return userCredentials["OAuthRequestURL"];
		}

		internal bool RegisterFitbit_GetAccessToken(string validation)
		{
			if (FitbitOAuthRequestToken == null || FitbitOAuthRequestTokenSecret == null)
			{
				return false;
			}
			string[] response;
			// A WebException during the exchange returns false and leaves the stored credentials
			// unchanged; other exceptions propagate.
			try { response = NetLib.FitbitFetcher.GetAccessTokens(FitbitOAuthRequestToken, FitbitOAuthRequestTokenSecret, validation); }
			catch (WebException) { return false; }
			// Each response element keeps the text after its first '=', as in the FatSecret step.
			CurrentUser.FitbitOauthToken = response[0].Split('=')[1];
			CurrentUser.FitibtOauthSecret = response[1].Split('=')[1];
			udc.SubmitChanges();
			NotifyPropertyChanged("HasFitbit");
			return true;
		}

		#endregion Setup

		#region data variables

		string _UserName = "";
		Users _currentUser = null;
		bool _isLoggedOn = false;
		string PasswordHash = "";
		/// <summary>
		/// Change flags: when set, the matching fetch reloads even if its collection already holds
		/// data; each fetch clears its own flag after loading.
		/// </summary>
		bool WeightChangeMade = false;
		bool ExerciseChangeMade = false;
		bool FoodChangeMade = false;
		internal string UserName
		{
			get { return _UserName; }
			set { _UserName = value; NotifyPropertyChanged("UserName"); }
		}
		internal string LoginMessage = "Log in: ";
		/// <summary>
		/// Setting the user refreshes every binding derived from the row, including the Has* and
		/// *Status names.
		/// </summary>
		private Users CurrentUser
		{
			get
			{
				return _currentUser;
			}
			set
			{
				_currentUser = value;
				NotifyPropertyChanged("CurrentUser");
				NotifyPropertyChanged("HasWithings");
				NotifyPropertyChanged("HasFitbit");
				NotifyPropertyChanged("HasFatSecret");
				NotifyPropertyChanged("WithingsStatus");
				NotifyPropertyChanged("FitbitStatus");
				NotifyPropertyChanged("FatSecretStatus");
			}
		}
		/// <summary>
		/// Each change also raises LoginStateChanged after the property notification.
		/// </summary>
		internal bool IsLoggedOn
		{
			get { return _isLoggedOn; }
			private set
			{
				_isLoggedOn = value;
				NotifyPropertyChanged("IsLoggedOn");
				OnLoginStateChanged(EventArgs.Empty);
			}
		}

		SecureString _password;
		internal SecureString Password
		{
			get
			{
				return _password;
			}
			set
			{
				_password = value;
			}
		}

		/// <summary>
		/// Assigned by the first constructor call; the constructor uses it to reject a second
		/// instance.
		/// </summary>
		internal static TrackerModel SingletonInstance;

		#endregion data variables

		#region properties

		internal ServiceEnum WeightService
		{
			get
			{
				// A null user reads as None; the stored text is compared ignoring case, so
				// "WITHINGS" maps to Withings, and any unknown text throws.
				if (CurrentUser == null || CurrentUser.WeightService.Equals("none", StringComparison.CurrentCultureIgnoreCase)) { return ServiceEnum.None; }
				else if (CurrentUser.WeightService.Equals("fitbit", StringComparison.CurrentCultureIgnoreCase)) { return ServiceEnum.Fitbit; }
				else if (CurrentUser.WeightService.Equals("Withings", StringComparison.CurrentCultureIgnoreCase)) { return ServiceEnum.Withings; }
				else if (CurrentUser.WeightService.Equals("FatSecret", StringComparison.CurrentCultureIgnoreCase)) { return ServiceEnum.FatSecret; }
				throw new ArgumentException("Error: Invalid Weight Service");
			}
			set
			{
				// CurrentUser must be non-null here. None and any unlisted value are stored as
				// "None".
				if (value == ServiceEnum.FatSecret) { CurrentUser.WeightService = "FatSecret"; }
				else if (value == ServiceEnum.Fitbit) { CurrentUser.WeightService = "Fitbit"; }
				else if (value == ServiceEnum.Withings) { CurrentUser.WeightService = "Withings"; }
				else { CurrentUser.WeightService = "None"; }
				// The flag makes the next weight fetch reload, and UserHasWeight is derived from
				// the stored text before the row is saved.
				WeightChangeMade = true;
				UserHasWeight = CurrentUser.WeightService != "None";
				NotifyPropertyChanged("WeightService");
				udc.SubmitChanges();
			}
		}
		internal ServiceEnum FoodIntakeService
		{
			get
			{
				// Food intake has no Withings case, so a stored "Withings" value throws here.
				if (CurrentUser == null || CurrentUser.FoodIntakeService.Equals("none", StringComparison.CurrentCultureIgnoreCase)) { return ServiceEnum.None; }
				else if (CurrentUser.FoodIntakeService.Equals("fitbit", StringComparison.CurrentCultureIgnoreCase)) { return ServiceEnum.Fitbit; }
				else if (CurrentUser.FoodIntakeService.Equals("FatSecret", StringComparison.CurrentCultureIgnoreCase)) { return ServiceEnum.FatSecret; }
				throw new ArgumentException("Error: Invalid Food Intake Service");
			}
			set
			{
				// Withings falls into the else branch and is stored as "None".
				if (value == ServiceEnum.FatSecret) { CurrentUser.FoodIntakeService = "FatSecret"; }
				else if (value == ServiceEnum.Fitbit) { CurrentUser.FoodIntakeService = "Fitbit"; }
				else { CurrentUser.FoodIntakeService = "None"; }
				FoodChangeMade = true;
				UserHasFood = CurrentUser.FoodIntakeService != "None";
				NotifyPropertyChanged("FoodIntakeService");
				udc.SubmitChanges();
			}
		}
		internal ServiceEnum ExerciseService
		{
			get
			{
				// Same mapping as FoodIntakeService: only None, Fitbit and FatSecret are accepted.
				if (CurrentUser == null || CurrentUser.ExerciseService.Equals("none", StringComparison.CurrentCultureIgnoreCase)) { return ServiceEnum.None; }
				else if (CurrentUser.ExerciseService.Equals("fitbit", StringComparison.CurrentCultureIgnoreCase)) { return ServiceEnum.Fitbit; }
				else if (CurrentUser.ExerciseService.Equals("FatSecret", StringComparison.CurrentCultureIgnoreCase)) { return ServiceEnum.FatSecret; }
				throw new ArgumentException("Error: Invalid Exercise Service");
			}
			set
			{
				// Withings also maps to "None" here; the flag and UserHasExercise follow as in the
				// weight setter.
				if (value == ServiceEnum.FatSecret) { CurrentUser.ExerciseService = "FatSecret"; }
				else if (value == ServiceEnum.Fitbit) { CurrentUser.ExerciseService = "Fitbit"; }
				else { CurrentUser.ExerciseService = "None"; }
				ExerciseChangeMade = true;
				UserHasExercise = CurrentUser.ExerciseService != "None";
				NotifyPropertyChanged("ExerciseService");
				udc.SubmitChanges();
			}
		}

		/// <summary>
		/// A service counts as linked when its key field is non-empty: the user ID for Withings,
		/// the OAuth token for Fitbit and FatSecret.
		/// </summary>
		internal bool HasWithings
		{
			get
			{
				if (CurrentUser == null || string.IsNullOrEmpty(CurrentUser.WithingsUserID)) { return false; }
				return true;
			}
		}
		internal bool HasFitbit
		{
			get
			{
				if (CurrentUser == null || string.IsNullOrEmpty(CurrentUser.FitbitOauthToken)) { return false; }
				return true;
			}
		}
		internal bool HasFatSecret
		{
			get
			{
				if (CurrentUser == null || string.IsNullOrEmpty(CurrentUser.FatSecretOauthToken)) { return false; }
				return true;
			}
		}

		bool _UserHasWeight = false;
		bool _UserHasExercise = false;
		bool _UserHasFood = false;
		/// <summary>
		/// Each of these three setters also notifies UserHasStatistics, since that value is
		/// computed from all three.
		/// </summary>
		internal bool UserHasWeight
		{
			get { return _UserHasWeight; }
			private set
			{
				_UserHasWeight = value;
				NotifyPropertyChanged("UserHasWeight");
				NotifyPropertyChanged("UserHasStatistics");
			}
		}
		internal bool UserHasExercise
		{
			get { return _UserHasExercise; }
			private set
			{
				_UserHasExercise = value;
				NotifyPropertyChanged("UserHasExercise");
				NotifyPropertyChanged("UserHasStatistics");
			}
		}
		internal bool UserHasFood
		{
			get { return _UserHasFood; }
			private set
			{
				_UserHasFood = value;
				NotifyPropertyChanged("UserHasFood");
				NotifyPropertyChanged("UserHasStatistics");
			}
		}
		/// <summary>
		/// True only when weight, food and exercise all have a service other than None.
		/// </summary>
		internal bool UserHasStatistics { get { return (UserHasFood && UserHasExercise && UserHasWeight); } }

		/// <summary>
		/// The fetch methods replace these collections as a whole, so the setters notify the new
		/// instance to bound views; Logoff empties them in place with Clear.
		/// </summary>
		ObservableCollection<IFoodIntakeResults> _FoodData = new ObservableCollection<IFoodIntakeResults>();
		internal ObservableCollection<IFoodIntakeResults> FoodData { get { return _FoodData; } set { _FoodData = value; NotifyPropertyChanged("FoodData"); } }

		ObservableCollection<IWeightResults> _WeightData = new ObservableCollection<IWeightResults>();
		internal ObservableCollection<IWeightResults> WeightData { get { return _WeightData; } set { _WeightData = value; NotifyPropertyChanged("WeightData"); } }

		ObservableCollection<IExerciseResults> _ExerciseData = new ObservableCollection<IExerciseResults>();
		internal ObservableCollection<IExerciseResults> ExerciseData { get { return _ExerciseData; } set { _ExerciseData = value; NotifyPropertyChanged("ExerciseData"); } }

		ObservableCollection<WeeklyStatistics> _WeeklyStats = new ObservableCollection<WeeklyStatistics>();
		public ObservableCollection<WeeklyStatistics> WeeklyStats { get { return _WeeklyStats; } private set { _WeeklyStats = value; NotifyPropertyChanged("WeeklyStats"); } }

		internal string DatabaseFolder
		{
			get { return _databaseFolder; }
		}
		internal string UserDatabaseFile
		{
			get { return _userDatabaseFile; }
		}
		#endregion properties

		#region Events

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// The event is read once for the null check and again for the call, so a handler removed
		/// between the two on another thread can cause a NullReferenceException.
		/// </summary>
		protected void NotifyPropertyChanged(string info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}

		public event UpdateBindingsEventHandler LoginStateChanged;
		protected virtual void OnLoginStateChanged(EventArgs e)
		{
			if (LoginStateChanged != null)
				LoginStateChanged(this, e);
		}

		#endregion Event

		#region methods
		internal void Login()
		{
			// All flags are set first so the next fetches reload for whichever user ends up signed
			// in.
			WeightChangeMade = true;
			ExerciseChangeMade = true;
			FoodChangeMade = true;
			// UserName is declared UNIQUE, so at most one row matches; an unknown name gives null.
			var results = (from x in udc.Users where x.UserName == this._UserName select x).SingleOrDefault();
			if (results == null)
			{
				IsLoggedOn = false;
				LoginMessage = "User Name or Password is incorrect";
				CurrentUser = null;
				UserHasWeight = false;
				UserHasFood = false;
				UserHasExercise = false;
				return;
			}

			// The entered password is hashed the same way as at registration and compared as a
			// Base64 string.
			PasswordHash = SecureStringToSHA1(Password);
			// On a wrong password the UserHas* values are not reset here, unlike the unknown-name
			// branch.
			if (results.PasswordHash != PasswordHash)
			{
				IsLoggedOn = false;
				LoginMessage = "User Name or Password is incorrect";
				CurrentUser = null;
				return;
			}
			IsLoggedOn = true;
			LoginMessage = "Success!\n\nGo to the \"User Settings\" tab to set up your services";
			CurrentUser = results;
			NotifyPropertyChanged("IsLoggedOn");
			NotifyPropertyChanged("HasWithings");
			NotifyPropertyChanged("HasFitbit");
			NotifyPropertyChanged("HasFatSecret");
			NotifyPropertyChanged("WeightService");
			NotifyPropertyChanged("FoodIntakeService");
			NotifyPropertyChanged("ExerciseService");
			// The flags come from the stored text compared exactly with "None", while the service
			// getters compare ignoring case.
			UserHasWeight = CurrentUser.WeightService != "None";
			UserHasExercise = CurrentUser.ExerciseService != "None";
			UserHasFood = CurrentUser.FoodIntakeService != "None";
		}
		/// <summary>
		/// Resets every flag, empties the data collections in place and clears the password;
		/// Password must be non-null here, because Clear is called on it.
		/// </summary>
		internal void Logoff()
		{
			WeightChangeMade = true;
			ExerciseChangeMade = true;
			FoodChangeMade = true;
			UserHasExercise = false;
			UserHasFood = false;
			UserHasWeight = false;
			IsLoggedOn = false;
			CurrentUser = null;
			Password.Clear();
			LoginMessage = "Login: ";
			UserName = "";
			ExerciseData.Clear();
			FoodData.Clear();
			WeightData.Clear();
			NotifyPropertyChanged("IsLoggedOn");
			NotifyPropertyChanged("HasWithings");
			NotifyPropertyChanged("HasFitbit");
			NotifyPropertyChanged("HasFatSecret");
			NotifyPropertyChanged("WeightService");
			NotifyPropertyChanged("FoodIntakeService");
			NotifyPropertyChanged("ExerciseService");
		}
		/// <summary>
		/// success is false only when the name is already taken; the returned string is the message
		/// to show.
		/// </summary>
		internal string RegisterNewUser(string NewUserName, System.Security.SecureString one, out bool success)
		{
			Users newUser = null;

			try
			{
				// Single throws when no row matches, so the catch block is the insert path; any
				// other exception thrown by the lookup also ends there.
				udc.Users.Single(x => x.UserName == NewUserName);
				success = false;
				return "That User Name is already taken";
			}
			catch (Exception)
			{
				// The three service columns are set to "None" explicitly, matching the table
				// defaults.
				newUser = new Users();
				newUser.UserName = NewUserName;
				newUser.PasswordHash = SecureStringToSHA1(one);
				newUser.ExerciseService = "None";
				newUser.FoodIntakeService = "None";
				newUser.WeightService = "None";
				udc.Users.InsertOnSubmit(newUser);
				udc.SubmitChanges();
				success = true;
				return "Registered!";
			}
		}

		/// <summary>
		/// Clears the stored credentials for the chosen service and saves them; None or any other
		/// value returns false without changes.
		/// </summary>
		internal bool DeleteService(ServiceEnum service)
		{
			// Set for every call, so the next weight fetch reloads even if food or exercise was
			// the service unlinked.
			WeightChangeMade = true;
			if (service == ServiceEnum.Withings)
			{
				CurrentUser.WithingsUserID = "";
				CurrentUser.WithingsPublicKey = "";
				udc.SubmitChanges();
			}
			else if (service == ServiceEnum.FatSecret)
			{
				CurrentUser.FatSecretOauthSecret = "";
				CurrentUser.FatSecretOauthToken = "";
				udc.SubmitChanges();
			}
			else if (service == ServiceEnum.Fitbit)
			{
				CurrentUser.FitbitOauthToken = "";
				CurrentUser.FitibtOauthSecret = "";
				udc.SubmitChanges();
			}
			else
			{
				return false;
			}
			// The choices that named the unlinked service fall back to None.
			if (WeightService == service) { WeightService = ServiceEnum.None; }
			if (FoodIntakeService == service) { FoodIntakeService = ServiceEnum.None; }
			if (ExerciseService == service) { ExerciseService = ServiceEnum.None; }
			NotifyPropertyChanged("HasWithings");
			NotifyPropertyChanged("HasFitbit");
			NotifyPropertyChanged("HasFatSecret");
			NotifyPropertyChanged("WeightService");
			NotifyPropertyChanged("FoodIntakeService");
			NotifyPropertyChanged("ExerciseService");
			return true;
		}

		#endregion methods

		/// <summary>
		/// Steps back to the previous Sunday, or returns a Sunday unchanged; a Wednesday steps back
		/// three days. Time of day is kept, so callers pass .Date to get midnight.
		/// </summary>
		DateTime GetStartOfWeek(DateTime date)
		{
			DateTime sunday;
			switch (date.DayOfWeek)
			{
				case DayOfWeek.Sunday:
					sunday = date;
					break;
				case DayOfWeek.Monday:
					sunday = date.AddDays(-1);
					break;
				case DayOfWeek.Tuesday:
					sunday = date.AddDays(-2);
					break;
				case DayOfWeek.Wednesday:
					sunday = date.AddDays(-3);
					break;
				case DayOfWeek.Thursday:
					sunday = date.AddDays(-4);
					break;
				case DayOfWeek.Friday:
					sunday = date.AddDays(-5);
					break;
				case DayOfWeek.Saturday:
					sunday = date.AddDays(-6);
					break;
				default:
					// Thrown only for an integer outside the seven DayOfWeek values.
					throw new ArgumentOutOfRangeException("Argument is apparently not a day of the week.");
			}
			return sunday;
		}

		/// <summary>
		/// Returns the Base64 text of the SHA-1 digest of the password; a 20-byte digest gives 28
		/// characters. On a hashing error it logs and returns an empty string.
		/// </summary>
		public static string SecureStringToSHA1(SecureString password)
		{
				int passwordlength = password.Length;
				char[] wrappedpassword = new char[passwordlength];

				IntPtr bstrpassword = Marshal.SecureStringToBSTR(password);
				// Exactly Length UTF-16 characters are copied from the BSTR into the char array.
				Marshal.Copy(bstrpassword, wrappedpassword, 0, passwordlength);
				// ZeroFreeBSTR clears the BSTR memory before freeing it, so only the char array
				// holds the password afterwards.
				Marshal.ZeroFreeBSTR(bstrpassword);

				string hash = "";
				
			try
			{
				SHA1 sha1 = SHA1.Create();
				// Encoding.Default is the system ANSI code page, so the same password can hash
				// differently on machines with other code pages.
				sha1.ComputeHash(Encoding.Default.GetBytes(wrappedpassword));
				hash = Convert.ToBase64String(sha1.Hash);
			}
			catch (Exception e)
			{
				Debug.WriteLine("Error in HashCode: " + e.Message);
			}

			// The copy is overwritten with nulls after hashing, on both the success and the error
			// path.
			for (int j = 0; j < wrappedpassword.Length; j++)
			{
				wrappedpassword[j] = '\0';
			}
			return hash;
		}

		#region NET

		/// <summary>
		/// All fetch methods share one return rule: false when no user is signed in or the service
		/// is not linked, true after a reload, and null when cached data was kept.
		/// </summary>
		internal bool? FetchWeightWithings(bool forceUpdate = false)
		{ // withings
			if (CurrentUser == null) { return false; }
			if (HasWithings == false) { return false; }
			// Reloads when the collection is empty, a reload is forced, or a service change set
			// the flag.
			if (WeightData.Count < 1 || forceUpdate || WeightChangeMade)
			{
				WeightData = new ObservableCollection<IWeightResults>(NetLib.WithingsFetcher.FetchWithingsResults(CurrentUser.WithingsUserID, CurrentUser.WithingsPublicKey));
				WeightChangeMade = false;
				return true;
			}
			return null;
		}
		internal bool? FetchWeightFatSecret(bool forceUpdate = false)
		{ // fatsecret
			if (CurrentUser == null) { return false; }
			if (HasFatSecret == false) { return false; }
			if (WeightData.Count < 1 || forceUpdate || WeightChangeMade)
			{
				// Days since the Unix epoch, UTC, with a fractional part; the int casts below
				// truncate it to a whole day number.
				double now = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalDays;
				// This month, then the last day of the month before and a day of the month before that.
				List<FatSecretWeightResults> temp = NetLib.FatSecretFetcher.WeightGetMonth(CurrentUser.FatSecretOauthToken, CurrentUser.FatSecretOauthSecret, true);
				// On the 10th, now minus 10 lands on the last day of the previous month, and 31
				// days before that lands in the month before it. The three results are joined in
				// one list.
				temp.AddRange(NetLib.FatSecretFetcher.WeightGetMonth(CurrentUser.FatSecretOauthToken, CurrentUser.FatSecretOauthSecret, ((int)(now - DateTime.UtcNow.Day)).ToString(), true));
				temp.AddRange(NetLib.FatSecretFetcher.WeightGetMonth(CurrentUser.FatSecretOauthToken, CurrentUser.FatSecretOauthSecret, ((int)(now - DateTime.UtcNow.Day - 31)).ToString(), true));
				WeightData = new ObservableCollection<IWeightResults>(temp);
				WeightChangeMade = false;
				return true;
			}
			return null;
		}
		/// <summary>
		/// Same rule as the other weight fetches; the final true is passed straight to the Fitbit
		/// fetcher.
		/// </summary>
		internal bool? FetchWeightFitbit(bool forceUpdate = false)
		{ // fitbit
			if (CurrentUser == null) { return false; }
			if (HasFitbit == false) { return false; }
			if (WeightData.Count < 1 || forceUpdate || WeightChangeMade)
			{
				WeightData = new ObservableCollection<IWeightResults>(NetLib.FitbitFetcher.FetchWeight(CurrentUser.FitbitOauthToken, CurrentUser.FitibtOauthSecret, true));
				WeightChangeMade = false;
				return true;
			}
			return null;
		}
		#region Food and Exercise
		/// <summary>
		/// Same three-month window as FetchWeightFatSecret, built from food entries.
		/// </summary>
		internal bool? FetchFoodFatSecret(bool forceUpdate = false)
		{ // fatsecret
			if (CurrentUser == null) { return false; }
			if (HasFatSecret == false) { return false; }
			if (FoodData.Count < 1 || forceUpdate || FoodChangeMade)
			{
				double now = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalDays;
				List<FatSecretFoodEntriesResults> temp = NetLib.FatSecretFetcher.FoodEntriesGetMonth(CurrentUser.FatSecretOauthToken, CurrentUser.FatSecretOauthSecret, true);
				temp.AddRange(NetLib.FatSecretFetcher.FoodEntriesGetMonth(CurrentUser.FatSecretOauthToken, CurrentUser.FatSecretOauthSecret, ((int)(now - DateTime.UtcNow.Day)).ToString(), true));
				temp.AddRange(NetLib.FatSecretFetcher.FoodEntriesGetMonth(CurrentUser.FatSecretOauthToken, CurrentUser.FatSecretOauthSecret, ((int)(now - DateTime.UtcNow.Day - 31)).ToString(), true));
				FoodData = new ObservableCollection<IFoodIntakeResults>(temp);
				FoodChangeMade = false;
				return true;
			}
			return null;
		}
		/// <summary>
		/// Replaces FoodData with the Fitbit results and clears FoodChangeMade.
		/// </summary>
		internal bool? FetchFoodFitbit(bool forceUpdate = false)
		{ // fitbit
			if (CurrentUser == null) { return false; }
			if (HasFitbit == false) { return false; }
			if (FoodData.Count < 1 || forceUpdate || FoodChangeMade)
			{
				FoodData = new ObservableCollection<IFoodIntakeResults>(NetLib.FitbitFetcher.FetchFoodIntake(CurrentUser.FitbitOauthToken, CurrentUser.FitibtOauthSecret, true));
				FoodChangeMade = false;
				return true;
			}
			return null;
		}
		/// <summary>
		/// Same three-month window as FetchWeightFatSecret, built from exercise entries.
		/// </summary>
		internal bool? FetchExerciseFatSecret(bool forceUpdate = false)
		{ // fatsecret
			if (CurrentUser == null) { return false; }
			if (HasFatSecret == false) { return false; }
			if (ExerciseData.Count < 1 || forceUpdate || ExerciseChangeMade)
			{
				double now = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalDays;
				List<FatSecretExerciseEntriesResults> temp = NetLib.FatSecretFetcher.ExerciseEntriesGetMonth(CurrentUser.FatSecretOauthToken, CurrentUser.FatSecretOauthSecret, true);
				temp.AddRange(NetLib.FatSecretFetcher.ExerciseEntriesGetMonth(CurrentUser.FatSecretOauthToken, CurrentUser.FatSecretOauthSecret, ((int)(now - DateTime.UtcNow.Day)).ToString(), true));
				temp.AddRange(NetLib.FatSecretFetcher.ExerciseEntriesGetMonth(CurrentUser.FatSecretOauthToken, CurrentUser.FatSecretOauthSecret, ((int)(now - DateTime.UtcNow.Day - 31)).ToString(), true));
				ExerciseData = new ObservableCollection<IExerciseResults>(temp);
				ExerciseChangeMade = false;
				return true;
			}
			return null;
		}
		/// <summary>
		/// Replaces ExerciseData with the Fitbit results and clears ExerciseChangeMade.
		/// </summary>
		internal bool? FetchExerciseFitbit(bool forceUpdate = false)
		{ // fitbit
			if (CurrentUser == null) { return false; }
			if (HasFitbit == false) { return false; }
			if (ExerciseData.Count < 1 || forceUpdate || ExerciseChangeMade)
			{
				ExerciseData = new ObservableCollection<IExerciseResults>(NetLib.FitbitFetcher.FetchExercise(CurrentUser.FitbitOauthToken, CurrentUser.FitibtOauthSecret, true));
				ExerciseChangeMade = false;
				return true;
			}
			return null;
		}
		#endregion
		/// <summary>
		/// Returns false without a user and null when any of the three data sets is still empty
		/// after fetching; otherwise it rebuilds WeeklyStats and returns true.
		/// </summary>
		internal bool? BuildStatistics(bool forceUpdate = false)
		{
			#region User
			if (CurrentUser == null) { return false; }
			#endregion User
			#region Exercise and Food
			// A None service fetches nothing, so that collection stays empty and the method
			// returns null below.
			if (forceUpdate || ExerciseChangeMade || ExerciseData.Count < 1)
			{
				if (ExerciseService == ServiceEnum.FatSecret) { FetchExerciseFatSecret(forceUpdate); }
				else if (ExerciseService == ServiceEnum.Fitbit) { FetchExerciseFitbit(forceUpdate); }
			}
			if (forceUpdate || FoodChangeMade || FoodData.Count < 1)
			{
				if (FoodIntakeService == ServiceEnum.FatSecret) { FetchFoodFatSecret(forceUpdate); }
				else if (FoodIntakeService == ServiceEnum.Fitbit) { FetchFoodFitbit(forceUpdate); }
			}
			#endregion Exercise and food
			#region Weight
			// Unlike food and exercise, a weight service of None throws instead of returning.
			switch (WeightService)
			{
				case ServiceEnum.Withings: if (forceUpdate || WeightChangeMade || WeightData.Count < 1) { FetchWeightWithings(forceUpdate); } break;
				case ServiceEnum.FatSecret: if (forceUpdate || WeightChangeMade || WeightData.Count < 1) { FetchWeightFatSecret(forceUpdate); } break;
				case ServiceEnum.Fitbit: if (forceUpdate || WeightChangeMade || WeightData.Count < 1) { FetchWeightFitbit(forceUpdate); } break;
				case ServiceEnum.None:
				default:
					throw new System.ComponentModel.InvalidEnumArgumentException("None cannot be selected for Weight Service for Statistics");
			}
			#endregion Weight
			#region Build Database
			// Every set must hold data, since Min on an empty sequence would throw below.
			if (ExerciseData == null || ExerciseData.Count < 1) { return null; }
			if (FoodData == null || FoodData.Count < 1) { return null;  }
			if (WeightData == null || WeightData.Count < 1) { return null; }
			// The first week is the Sunday before the earliest entry across all three sets.
			DateTime startOfWeek = GetStartOfWeek(FoodData.Min(x => x.Date.Date));
			DateTime start = GetStartOfWeek(ExerciseData.Min(x => x.Date.Date));
			if (start < startOfWeek) { startOfWeek = start; }
			start = GetStartOfWeek(WeightData.Min(x => x.Date.Date));
			if (start < startOfWeek) { startOfWeek = start; }

			DateTime curStartOfWeek = GetStartOfWeek(DateTime.Now.Date);
			WeeklyStats = new ObservableCollection<WeeklyStatistics>();
			// One row per week from that Sunday up to and including the current week, even for
			// weeks without entries.
			while (startOfWeek.Date <= curStartOfWeek.Date)
			{
				DateTime endofweek = startOfWeek.AddDays(7);
				// Each week covers [Sunday, next Sunday); weight compares full timestamps, while
				// food and exercise compare their dates.
				WeeklyStats.Add(new WeeklyStatistics(startOfWeek,
					WeightData.Where(x => x.Date >= startOfWeek && x.Date < endofweek).Select(y => y.Weight),
					FoodData.Where(z => z.Date.Date >= startOfWeek && z.Date.Date < endofweek).Select(a => a.CaloriesEaten),
					ExerciseData.Where(z => z.Date.Date >= startOfWeek && z.Date.Date < endofweek).Select(a => a.CaloriesBurned)));
				startOfWeek = startOfWeek.AddDays(7);
			}
			// With two or fewer weeks, ActualWeightChange is not set.
			if (WeeklyStats.Count > 2)
			{
				// The edge weeks use one-sided differences and inner weeks a centered one; for
				// averages 80, 79, 77 the changes are -1, -1.5 and -2.
				WeeklyStats.First().ActualWeightChange = WeeklyStats[1].WeightAvg - WeeklyStats.First().WeightAvg;
				int last = WeeklyStats.IndexOf(WeeklyStats.Last());
				WeeklyStats[last].ActualWeightChange = WeeklyStats[last].WeightAvg - WeeklyStats[last - 1].WeightAvg;
				for (int i = 1; i < WeeklyStats.Count - 1; i++)
				{
					WeeklyStats[i].ActualWeightChange = (WeeklyStats[i + 1].WeightAvg - WeeklyStats[i - 1].WeightAvg) / 2;
				}
			}
			return true;
			#endregion Build Database
		}

		#endregion Net
	}
}
