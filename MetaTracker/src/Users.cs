	/*
	 * Maps one row of the main.Users table to an object that raises change notifications, for use
	 * with a LINQ data context. Each mapped property follows the same setter pattern: it compares
	 * the incoming value with its field and does nothing if they are equal. Otherwise it raises
	 * PropertyChanging, stores the value, then raises PropertyChanged with the property name. The
	 * two protected Send methods are the only places events are raised, so subclasses can override
	 * them to intercept every change. Most columns are varchar(50) strings that hold the chosen
	 * service names, OAuth tokens and secrets, and account identifiers.
	 */
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	/// <summary>
	/// Binds the class to the Users table in the main schema.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="main.Users")]
	public class Users : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared instance is reused for every PropertyChanging event, so no property name is
		/// passed before a change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private string _exerciseService;
		
		private string _fatSecretOauthSecret;
		
		private string _fatSecretOauthToken;
		
		private string _fitbitOauthToken;
		
		private string _fitibtOauthSecret;
		
		private string _foodIntakeService;
		
		private string _passwordHash;
		
		/// <summary>
		/// Nullable so that a new, unsaved user can have no key until the database generates one.
		/// </summary>
		private System.Nullable<int> _userID;
		
		private string _userName;
		
		private string _weightService;
		
		private string _withingsPublicKey;

		private string _withingsUserID;

		public Users()
		{
		}

		public event PropertyChangingEventHandler PropertyChanging;
		public event PropertyChangedEventHandler PropertyChanged;

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_exerciseService", Name="ExerciseService", DbType="varchar(50)", AutoSync=AutoSync.Never)]
		public string ExerciseService
		{
			get
			{
				return this._exerciseService;
			}
			set
			{
				// String != compares contents, so assigning an equal string in a new instance
				// raises no events.
				if ((this._exerciseService != value))
				{
					// Changing is raised before the field is written, so a listener still sees the
					// old value; Changed follows only after the new value is stored.
					this.SendPropertyChanging();
					this._exerciseService = value;
					this.SendPropertyChanged("ExerciseService");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_fatSecretOauthSecret", Name="FatSecretOauthSecret", DbType="varchar(50)", AutoSync=AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		public string FatSecretOauthSecret
		{
			get
			{
				return this._fatSecretOauthSecret;
			}
			set
			{
				if ((this._fatSecretOauthSecret != value))
				{
					this.SendPropertyChanging();
					this._fatSecretOauthSecret = value;
					this.SendPropertyChanged("FatSecretOauthSecret");
				}
			}
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_fatSecretOauthToken", Name="FatSecretOauthToken", DbType="varchar(50)", AutoSync=AutoSync.Never)]
		public string FatSecretOauthToken
		{
			get
			{
				return this._fatSecretOauthToken;
			}
			set
			{
				if ((this._fatSecretOauthToken != value))
				{
					this.SendPropertyChanging();
					this._fatSecretOauthToken = value;
					this.SendPropertyChanged("FatSecretOauthToken");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_fitbitOauthToken", Name="FitbitOauthToken", DbType="varchar(50)", AutoSync=AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		public string FitbitOauthToken
		{
			get
			{
				return this._fitbitOauthToken;
			}
			set
			{
				if ((this._fitbitOauthToken != value))
				{
					this.SendPropertyChanging();
					this._fitbitOauthToken = value;
					this.SendPropertyChanged("FitbitOauthToken");
				}
			}
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_fitibtOauthSecret", Name="FitibtOauthSecret", DbType="varchar(50)", AutoSync=AutoSync.Never)]
		public string FitibtOauthSecret
		{
			get
			{
				return this._fitibtOauthSecret;
			}
			set
			{
				if ((this._fitibtOauthSecret != value))
				{
					this.SendPropertyChanging();
					this._fitibtOauthSecret = value;
					this.SendPropertyChanged("FitibtOauthSecret");
				}
			}
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_foodIntakeService", Name="FoodIntakeService", DbType="varchar(50)", AutoSync=AutoSync.Never)]
		public string FoodIntakeService
		{
			get
			{
				return this._foodIntakeService;
			}
			set
			{
				if ((this._foodIntakeService != value))
				{
					this.SendPropertyChanging();
					this._foodIntakeService = value;
					this.SendPropertyChanged("FoodIntakeService");
				}
			}
		}
		
		/// <summary>
		/// The only column marked CanBeNull=false, with a fixed char(20) width, unlike the
		/// varchar(50) columns.
		/// </summary>
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_passwordHash", Name="PasswordHash", DbType="char(20)", AutoSync=AutoSync.Never, CanBeNull=false)]
		public string PasswordHash
		{
			get
			{
				return this._passwordHash;
			}
			set
			{
				if ((this._passwordHash != value))
				{
					this.SendPropertyChanging();
					this._passwordHash = value;
					this.SendPropertyChanged("PasswordHash");
				}
			}
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_userID", Name="UserID", DbType="INTEGER", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.Never)]
		public System.Nullable<int> UserID
		{
			get
			{
				return this._userID;
			}
			set
			{
				// Nullable comparison treats null to null as equal, so clearing an already null
				// key raises nothing.
				if ((this._userID != value))
				{
					this.SendPropertyChanging();
					this._userID = value;
					this.SendPropertyChanged("UserID");
				}
			}
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_userName", Name="UserName", DbType="varchar(50)", AutoSync=AutoSync.Never)]
		public string UserName
		{
			get
			{
				return this._userName;
			}
			set
			{
				if ((this._userName != value))
				{
					this.SendPropertyChanging();
					this._userName = value;
					this.SendPropertyChanged("UserName");
				}
			}
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_weightService", Name="WeightService", DbType="varchar(50)", AutoSync=AutoSync.Never)]
		public string WeightService
		{
			get
			{
				return this._weightService;
			}
			set
			{
				if ((this._weightService != value))
				{
					this.SendPropertyChanging();
					this._weightService = value;
					this.SendPropertyChanged("WeightService");
				}
			}
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_withingsPublicKey", Name="WithingsPublicKey", DbType="varchar(50)", AutoSync=AutoSync.Never)]
		public string WithingsPublicKey
		{
			get
			{
				return this._withingsPublicKey;
			}
			set
			{
				if ((this._withingsPublicKey != value))
				{
					this.SendPropertyChanging();
					this._withingsPublicKey = value;
					this.SendPropertyChanged("WithingsPublicKey");
				}
			}
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_withingsUserID", Name="WithingsUserID", DbType="varchar(50)", AutoSync=AutoSync.Never)]
		public string WithingsUserID
		{
			get
			{
				return this._withingsUserID;
			}
			set
			{
				if ((this._withingsUserID != value))
				{
					this.SendPropertyChanging();
					this._withingsUserID = value;
					this.SendPropertyChanged("WithingsUserID");
				}
			}
		}
		
		/// <summary>
		/// Protected virtual so a subclass can change how the pre-change event is raised.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			// Skips raising when nobody has subscribed, since invoking a null delegate would
			// throw.
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// A new PropertyChangedEventArgs is created on each call, carrying the name passed by the
		/// setter.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
