/*
 * Hosts the oscilloscope view and the tool object behind it. The constructor creates MyTool, seeds
 * the time scale from the controller's servo period, keeps the recent-parameter limit in step with
 * the view settings, and moves focus between the 2D and 3D views when the mode changes. MyTool
 * holds traces, cursors, profiles and capture settings, and saves and restores them per profile as
 * XML. A background thread runs the captures. The UI side sets _continueCapture and signals
 * _eventActivate; the thread configures SCOPE and TRIGGER, signals _eventActivated, polls TABLE
 * rows or a FIFO text stream, and in a finally block releases the table range, scope lock, FIFO
 * transfer and SCOPE_DELAY before signalling again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq; // for MoveNext(), All() function
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Input;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.OscilloscopeTool.Themes;
using Jalvador.BaseLib;
using Jalvador.PlugIns.OscilloscopeTool.Properties;
using Jalvador.Themes;
using Jalvador.SharedLibrary.Functionalities;
using Pelrorix.Windows.Controls;
using System.Threading;
using System.Collections.ObjectModel;

namespace Jalvador.PlugIns.OscilloscopeTool
{
	/// <summary>
	/// Interaction logic for OscilloscopeControl.xaml
	/// </summary>
	#pragma warning disable 419
	public partial class OscilloscopeControl : UserControl, IToolControl, IHelp
	{
		private readonly	MyTool					_tool;
		private readonly	LogarithmicScaleHelper	_timeScaleHelper;

		public OscilloscopeControl()
		{
			_tool									= new MyTool(this);
			// The servo period is converted from microseconds to seconds (times 1e-6) and passed
			// with 20 to the logarithmic time-scale helper.
			_timeScaleHelper						= new LogarithmicScaleHelper(Tool.Controller.SysVars.ServoPeriod * 1e-06, 20d);
			InitializeComponent();
			// Raised after InitializeComponent, because ScopeView reads __ScopeView, which exists
			// only once the markup is loaded.
			_tool.RaiseScopeViewChanged();

			var scopeSettings						= __ScopeView.Settings;
			_tool.ParamsInfos.Root.MaxRecent		= scopeSettings.NumRecentParamNames;
			scopeSettings.PropertyChanged			+= (o, e) =>
			{
				if (e.PropertyName == "NumRecentParamNames")
					_tool.ParamsInfos.Root.MaxRecent	= scopeSettings.NumRecentParamNames;
			};

			__ScopeView.PropertyChanged				+= (o, e) =>
			{
				if (e.PropertyName == "Mode")
				{
					// Focus moves at Input priority, after the current mode change has been
					// processed.
					Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
					{
						if (__ScopeView.Mode.Is3DMode())
							__ScopeView3D.Focus();
						else
							__ScopeView.Focus();
					}));
				}
			};

			__ScopeView.InitFromScopeSettings();
			// The tool becomes the DataContext only after the view has been initialised from its
			// settings.
			DataContext								= _tool;
		}

		public ITool							Tool					{ get { return _tool; } }

		public IInputElement					DefaultFocusedElement
		{
			get
			{
				var scopeView						= __ScopeView;
				if (null == scopeView)
					return null;

				// Focus goes to the 3D view in 3D modes and to the 2D view otherwise.
				return scopeView.Mode.Is3DMode() ? (IInputElement)__ScopeView3D : scopeView;
			}
		}

		public string							HelpKeyword				{ get { return "MotionPerfect/Oscilloscope"; } }

		/// <summary>
		/// Tool state and capture engine. Properties raise change notifications bound by the
		/// control, and CaptureProc runs on a background thread started in OnWakeUp.
		/// </summary>
		internal class MyTool : Tool<OscilloscopeControl>
		{
			#region === private fields ===============================================================
			private const string			_keyScopeSettings						= "ScopeSettings";
			private const string			_keyTraceInfos							= "TraceInfos";
			private const string			_keyCursorInfos							= "CursorInfos";
			private const string			_keyProfiles							= "Profiles";
			private const string			_keyProfile								= "Profile";
			private const string			_keyProfileName							= "Name";
			private const string			_keyCurrentProfile						= "CurrentProfile";
			private const string			_keyConfig								= "Config";
			private const string			_keyTimePerDivision						= "TimePerDivision";
			private const string			_keyMaxChunkSize						= "MaxChunkSize";
			private const string			_keyTriggerMode							= "TriggerMode";
			private const string			_keyIsProgramTriggering					= "IsProgramTriggering";
			private const string			_keyIsExpanded							= "IsExpanded";
			private const string			_keyIsAutoHide							= "IsAutoHide";
			private const string			_keyViewMode							= "ViewMode";
			private const string			_keyDisplayTextInfo						= "DisplayTextInfo";
			private const string			_keyUseScopeDelay						= "UseScopeDelay";
			private const string			_keyScopeDelay							= "ScopeDelay";
			/// <summary>
			/// _eventActivate wakes the capture thread to start or stop. _eventActivated is set
			/// back when a capture has started or when an attempt or capture has ended, including
			/// failures.
			/// </summary>
			private readonly	AutoResetEvent		_eventActivate							= new AutoResetEvent(false);
			private readonly	AutoResetEvent		_eventActivated							= new AutoResetEvent(false);
			private readonly	bool				_canUseAutoReArm						= false;
			/// <summary>
			/// Defaults to 8. The constructor raises it to the SCOPE token's maximum minus 5 but
			/// never below 8: a maximum of 20 gives 15, a maximum of 10 gives 8.
			/// </summary>
			private				int					_maxCaptureTraces						= 8;
			private				bool				_supportsCycle							= false;
			private				bool				_supports_SCOPE_FIFO_ALLOWS_SEND_BACK_CHAR=false;
			private				bool				_supports_SCOPE_DELAY_SCOPE_TRIGGER_POS	= false;
			/// <summary>
			/// 0 suppresses capture error pop-ups; OnHibernate sets it. CaptureProc resets it to 1
			/// when the thread starts.
			/// </summary>
			private				int					_displayErrorMessages					= 1;
			private	readonly	SimpleCommunicationsContext _commandContext = new SimpleCommunicationsContext();

			private 			Thread				_captureThread;
			private				bool				_continueCapture;
			private				int					_scopeLockId;
			/// <summary>
			/// Volatile because the UI thread clears it to end the capture thread's outer loop.
			/// </summary>
			private volatile	bool				_continueCaptureThread;
			private				bool				_isCaptureUsingFIFO						= false;
			private				ParamsInfos			_paramInfos;
			private				List<SystemVariable.Info_t> _infos							= new List<SystemVariable.Info_t>();
			private				SystemVariable.Info_t _infoSCOPE_POS;
			private				SystemVariable.Info_t _infoTRIGGER_SCOPE_POS;
			private				SystemVariable.Info_t _infoSCOPE_CYCLE_COUNT;
			private				int					_maxChunkSize							= 8;
			private				bool				_isProgramTriggering;
			private				bool				_isExpanded								= true;
			private				bool				_isTriggering;
			private				bool				_isAutoHide;
			private	readonly	ObservableCollection<TraceInfo> _traceInfos					= new ObservableCollection<TraceInfo>();
			private	readonly	ObservableCollection<CursorInfo> _cursorInfos				= new ObservableCollection<CursorInfo>();
			private				ScopeCaptureSettings _captureSettings;
			private	readonly	ObservableCollection<ProfileInfo> _profileInfos				= new ObservableCollection<ProfileInfo>();

			private				bool				_useScopeDelay;
			private				int					_scopeDelay;
			private				bool				_supportsTriggerPosition;
			private				CursorInfo			_scopeTriggerPosCursorInfo;
			/// <summary>
			/// Read buffer for block chunks, reused across reads and grown on demand.
			/// </summary>
			private				double?[]			_chunk;

			#endregion

			#region ==== private methods ===============================================================
			internal MyTool(OscilloscopeControl control) :
				base(control, _factory)
			{
				this.Title							= Localizable.TitleOscilloscope;
				CaptureSettings						= new ScopeCaptureSettings(base.Controller);
				CaptureSettings.TableSize			= (int)Controller.StaticData.Memory.MaxTableEntries;
				_paramInfos							= new ParamsInfos(base.Controller);

				_infoSCOPE_POS						= new SystemVariable.Info_t("SCOPE_POS");
				_infoTRIGGER_SCOPE_POS				= new SystemVariable.Info_t("SCOPE_TRIGGER_POS");
				_infoSCOPE_CYCLE_COUNT				= new SystemVariable.Info_t("SCOPE_CYCLE_COUNT");
			
				// Controller feature probes decide whether cycle counts, auto re-arm, FIFO
				// send-back and SCOPE_DELAY are used.
				_supportsCycle						= Controller.SupportsFeature("SCOPE_CYCLE_COUNT_Added");
				_canUseAutoReArm					= Controller.SupportsFeature("Auto_TRIGGER");
				_supports_SCOPE_FIFO_ALLOWS_SEND_BACK_CHAR	= Controller.SupportsFeature("SCOPE_FIFO_ALLOWS_SEND_BACK_CHAR");
				_supports_SCOPE_DELAY_SCOPE_TRIGGER_POS		= Controller.SupportsFeature("SCOPE_DELAY");

				// Get the 'SCOPE' token. Number of actual traces the SCOPE command supports seems to be a little
				// smaller than the maximum numeric value you can pass to it. We set to a smaller value to not get any
				// unexpected results:
				var tk_SCOPE = Controller.TokenTable.FindToken<TOKENTABLE.TokenNormal_t>(tkn => tkn._name == "SCOPE");
				if (tk_SCOPE != null)
					_maxCaptureTraces = Math.Max(8, (int)tk_SCOPE._maxNumeric - 5);
			}

			/// <summary>
			/// When a profile gains the selected flag, its settings are loaded. When it loses the
			/// flag, the live state is saved into it.
			/// </summary>
			private void ProfileIsSelectedProfile_NotifyPropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				if (e.PropertyName != "IsSelectedProfile") return;
				var profileInfo = sender as ProfileInfo;
				if (null!=profileInfo)
				{
					if (profileInfo.IsSelectedProfile)
						this.ChangeSettingsDependingProfile(profileInfo);
					else
						this.SaveSettingsToProfile(profileInfo);
				}
			}

			/// <summary>
			/// A new background capture thread is created on each wake. The cancel flag and lock id
			/// are reset before it starts.
			/// </summary>
			protected override void OnWakeUp()
			{
				base.OnWakeUp();

				_captureThread								= new Thread(CaptureProc);
				_commandContext.Cancel						= false;
				_captureThread.IsBackground					= true;
				_continueCaptureThread						= true;
				_scopeLockId								= 0;

				_captureThread.Start();
				_control.__ScopeView3D.Load3DEngine(ScopeView);
				_control.__ScopeView.Load();
				_control.__ScopeView3D.Navigator.MouseOverEvent += _control.Navigation_OnMouseOver;
				_control.__ScopeView.Navigator.MouseOverEvent += _control.Navigation_OnMouseOver;

				// Unsubscribing first keeps the handler from being attached twice across repeated
				// wakes.
				Controller.AsyncMessage						-= this.OnController_AsyncMessage;
				Controller.AsyncMessage						+= this.OnController_AsyncMessage;
			}

			/// <summary>
			/// Order matters. The views are unloaded, pop-ups suppressed, and a running capture
			/// stopped with a 1 s wait. Then the loop flag is cleared, pending commands cancelled,
			/// and the thread woken out of WaitOne. If it does not exit within 500 ms it is
			/// aborted, and any scope lock it left is released.
			/// </summary>
			protected override void OnHibernate()
			{
				_control.__ScopeView.Unload();
				_control.__ScopeView3D.Unload3DEngine();
				if (null != _captureThread)
				{
					_displayErrorMessages						= 0;
					if (IsTriggering)
						SetCapture(false, 1000);

					_continueCaptureThread						= false;
					_commandContext.Cancel						= true;
					_eventActivate.Set();
					if (!_captureThread.Join(500))
						_captureThread.Abort();

					if (_scopeLockId != 0)
					{
						ScopeLock.ReleaseLock(_scopeLockId);
						_scopeLockId							= 0;
					}

					_captureThread								= null;
				}

				Controller.AsyncMessage						-= this.OnController_AsyncMessage;
				base.OnHibernate();
			}

			protected override void Dispose()
			{
				var pi											= _paramInfos; _paramInfos = null;
				pi?.Dispose();
				base.Dispose();
			}

			/// <summary>
			/// Only non-user settings are written: a CurrentProfile attribute, the selected
			/// profile's live settings at top level, and a Profiles element. There the selected
			/// profile is rebuilt from live state and the others come from their stored Settings.
			/// Returns false, dropping the base result, when no profile is selected.
			/// </summary>
			protected override bool ToXml(XElement xeContent, bool userSettings)
			{
				bool fRet = base.ToXml(xeContent, userSettings);
				if (!userSettings)
				{
					var scopeView = ScopeView;
					var scope3DView = _control.__ScopeView3D;

					// SingleOrDefault throws if several profiles are marked selected.
					var profile = ProfileInfos.SingleOrDefault(profileInfo => profileInfo.IsSelectedProfile);
					if (profile == null) return false;

					var currentProfileSettings = CurrentProfileSettingsToXml();
					xeContent.Add(
						new XAttribute(_keyCurrentProfile, profile.Name), // save selected profile
						currentProfileSettings, // save settings of selected profile
						new XElement(_keyProfiles,
							ProfileInfos.Select(profileInfo =>
								profileInfo.IsSelectedProfile ?
									new XElement(_keyProfile, new XAttribute(_keyProfileName, profileInfo.Name), currentProfileSettings)
									: profileInfo.Settings) // save settings of profile (recent settings are available)
						)
					);
					fRet = true;
				}
				return fRet;
			}

			/// <summary>
			/// Builds the elements that ChangeSettingsDependingProfile reads back: a Config element
			/// with mode, flag and delay attributes plus capture settings, then 2D and 3D view
			/// settings, trace and cursor lists, and parameter infos when there are any.
			/// </summary>
			private IEnumerable<XElement> CurrentProfileSettingsToXml()
			{
				var scopeView								= ScopeView;
				var scope3DView								= _control.__ScopeView3D;

				var lstElements = new List<XElement>();
				lstElements.Add(new XElement(_keyConfig,
							new XAttribute(_keyTriggerMode, scopeView.TriggerRepeatMode.ToString()),
							new XAttribute(_keyIsProgramTriggering, IsProgramTriggering),
							new XAttribute(_keyMaxChunkSize, MaxChunkSize),
							new XAttribute(_keyTimePerDivision, scopeView.TimePerDivision),
							new XAttribute(_keyViewMode, scopeView.Mode),
							new XAttribute(_keyDisplayTextInfo, scopeView.DisplayTextInfo),
							new XAttribute(_keyIsExpanded, IsExpanded),
							new XAttribute(_keyIsAutoHide, IsAutoHide),
							new XAttribute(_keyUseScopeDelay, UseScopeDelay),
							new XAttribute(_keyScopeDelay, ScopeDelay),
							CaptureSettings.ToXML()));

				lstElements.Add(scopeView.Settings.ToXML());
				lstElements.Add(scope3DView.Settings.ToXML());
				lstElements.Add(new XElement(_keyTraceInfos, TraceInfos.Select(ti => ti.ToXML())));
				lstElements.Add(new XElement(_keyCursorInfos, CursorInfos.Select(ci => ci.ToXML())));
				var xe																	= _paramInfos.ToXML();
				if (null != xe) lstElements.Add(xe);

				return lstElements;
			}

			/// <summary>
			/// Rebuilds the profile list from Profiles/Profile elements and selects the one named
			/// by CurrentProfile. Content without Profile elements is wrapped whole into a profile
			/// named "Profile 0". Any exception is swallowed, leaving whatever had been applied so
			/// far.
			/// </summary>
			protected override void FromXML(XElement xeToolContent, bool userSettings)
			{
				base.FromXML(xeToolContent, userSettings);

				if (!userSettings)
				{
					try
					{
						var scopeView													= ScopeView;

						var profileName													= xeToolContent.GetAttributeValueOrDefault(_keyCurrentProfile, string.Empty);
						var profiles													= xeToolContent.Elements(_keyProfiles).Elements(_keyProfile);
						_profileInfos.Clear();

						ProfileInfo profile												= null;
						if (profiles != null && profiles.Any())
						{
							foreach (var xeProfile in profiles)
							{
								// Added without switching, so no selection change fires while
								// profiles load.
								var addedProfile										= AddNewProfile(xeProfile.GetAttributeValueOrDefault(_keyProfileName, string.Empty), xeProfile, false);
								// If several profiles share the current name, the last match is
								// selected. If none matches, no profile is selected or applied.
								if (xeProfile.GetAttributeValueOrDefault(_keyProfileName, string.Empty) == profileName)
								{
									profile												= addedProfile;
								}
							}
						}

						else
						{
							// All top-level children of the content become the default profile's
							// settings.
							var defaultProfile											= new XElement(_keyProfile, new XAttribute(_keyProfileName, string.Format("{0} 0", _keyProfile)), xeToolContent.Elements());
							profile														= AddNewProfile(string.Format("{0} 0", _keyProfile), defaultProfile, false);
						}

						if (null!=profile)
						{
							profile.IsSelectedProfile									= true;
							this.ChangeSettingsDependingProfile(profile);
						}
					}
					catch (Exception)
					{
						// Ignore
					}
				}
			}

			/// <summary>
			/// Applies a profile to the live tool. Config attributes fall back to defaults, capture
			/// settings are recreated when ScopeTableInfo is absent, and view settings load from
			/// the profile. Traces and cursors are rebuilt and parameters restored. An exception
			/// stops the remaining steps silently.
			/// </summary>
			private void ChangeSettingsDependingProfile(ProfileInfo currentProfile)
			{
				try
				{
					var scopeView									= ScopeView;
					var profileSettings								= currentProfile.Settings;

					var xeConfig									= profileSettings.Element(_keyConfig);
					scopeView.TriggerRepeatMode						= xeConfig.GetAttributeValueOrDefault(_keyTriggerMode		, TriggerRepeatMode.Single	);
					IsProgramTriggering								= xeConfig.GetAttributeValueOrDefault(_keyIsProgramTriggering, false );
					MaxChunkSize									= xeConfig.GetAttributeValueOrDefault(_keyMaxChunkSize		, 8		);

					scopeView.TimePerDivision						= xeConfig.GetAttributeValueOrDefault(_keyTimePerDivision	, 1d					);
					scopeView.Mode									= xeConfig.GetAttributeValueOrDefault(_keyViewMode		, ViewMode.Yt		);
					scopeView.DisplayTextInfo						= xeConfig.GetAttributeValueOrDefault(_keyDisplayTextInfo	, false				);
					IsExpanded										= xeConfig.GetAttributeValueOrDefault(_keyIsExpanded		, true				);
					IsAutoHide										= xeConfig.GetAttributeValueOrDefault(_keyIsAutoHide		, false				);

					UseScopeDelay									= xeConfig.GetAttributeValueOrDefault(_keyUseScopeDelay		, false				);
					ScopeDelay										= xeConfig.GetAttributeValueOrDefault(_keyScopeDelay		, 0					);

					XElement xeTableInfo=xeConfig == null ? null : xeConfig.Element("ScopeTableInfo");
					if (xeTableInfo !=null)
						CaptureSettings.FromXML(xeTableInfo);
					else
					{
						CaptureSettings								= new ScopeCaptureSettings(base.Controller);
						CaptureSettings.TableSize					= (int)Controller.StaticData.Memory.MaxTableEntries;
					}

					var scopeSettings								= scopeView.Settings;
					scopeSettings.FromXML(profileSettings);
					_control.__ScopeView3D.Settings.FromXML(profileSettings);

					// View traces and trace infos are both cleared, so rebuilt traces get
					// positions from 0 that match their TraceInfos entries.
					scopeView.RemoveTraces();
					RemoveAllTraces();

					var traceInfosElem								= profileSettings.Element(_keyTraceInfos);

					// Without a TraceInfos element, six empty traces are created.
					if (traceInfosElem != null)
						foreach (var e in traceInfosElem.Elements("TraceInfo"))
							AddNewTrace().FromXML(e);
					else
						for (int i = 0; i < 6; ++i)
							AddNewTrace();

					scopeView.RemoveCursors();
					_cursorInfos.Clear();

					var cursorInfosElem								= profileSettings.Element(_keyCursorInfos);
					if (cursorInfosElem != null)
						foreach (var e in cursorInfosElem.Elements("CursorInfo"))
							AddNewCursor().FromXML(e);
					else
						for (int i = 0; i < 4; ++i)
							AddNewCursor().Cursor.Position = (i + 1) * 0.2;

					// Gives every cursor a colour. For example, 2 colours and 4 cursors adds 2
					// default colours.
					if (scopeSettings.CursorColors.Count < _cursorInfos.Count)
						for (int i = scopeSettings.CursorColors.Count; i < _cursorInfos.Count; ++i)
							scopeSettings.CursorColors.AddDefaultColor();

					_paramInfos.OnFromXML(profileSettings);
					_paramInfos.CIR.UpdateBlockValues(CaptureSettings.BlockDataRanges.Count);

					// The trigger-position cursor is kept out of _cursorInfos and held only in
					// ScopeTriggerPosCursorInfo.
					var scopeTriggerPosCursor						= ScopeView.AddNewTriggerPosCursor();
					ScopeTriggerPosCursorInfo						= new CursorInfo(scopeTriggerPosCursor);
				}
				catch (Exception)
				{
					// ignore
				}
			}

			/// <summary>
			/// The view trace and its TraceInfo are added together, so positions in both lists stay
			/// equal.
			/// </summary>
			public TraceInfo AddNewTrace()
			{
				var trace										= ScopeView.AddNewTrace();
				var ti											= new TraceInfo(trace, _paramInfos);
				_traceInfos.Add(ti);
				return ti;
			}

			public CursorInfo AddNewCursor()
			{
				var cursor										= ScopeView.AddNewCursor();
				var ti											= new CursorInfo(cursor);
				_cursorInfos.Add(ti);
				return ti;
			}

			/// <summary>
			/// The handler is attached before the profile joins the list. With
			/// shouldChangeToCurrentProfile, the current profile is deselected first (saving it)
			/// and then the new one is selected (loading it).
			/// </summary>
			public ProfileInfo AddNewProfile(string name, XElement settings, bool shouldChangeToCurrentProfile)
			{
				var profileInfo = new ProfileInfo(settings, name);
				profileInfo.PropertyChanged						+= ProfileIsSelectedProfile_NotifyPropertyChanged;
				_profileInfos.Add(profileInfo);

				if (shouldChangeToCurrentProfile)
				{
					var currentProfileInfo						= ProfileInfos.SingleOrDefault(pr => pr.IsSelectedProfile);
					if (null != currentProfileInfo) currentProfileInfo.IsSelectedProfile = false;

					profileInfo.IsSelectedProfile				= true; 
				}

				return profileInfo;
			}

			/// <summary>
			/// Out-of-range indexes are ignored. Otherwise the info is disposed and the same
			/// position is removed from both the info list and the view.
			/// </summary>
			public void RemoveTrace(int index)
			{
				if (index < 0 || index >= _traceInfos.Count)
					return;

				_traceInfos[index].Dispose();
				_traceInfos.RemoveAt(index);
				ScopeView.RemoveTrace(index);
			}

			public void RemoveAllTraces()
			{
				// Only the info list is cleared here; callers remove the view traces themselves.
				foreach (var traceInfo in _traceInfos)
					traceInfo.Dispose();
				_traceInfos.Clear();
			}

			public void RemoveCursor(int index)
			{
				if (index < 0 || index >= _cursorInfos.Count)
					return;

				_cursorInfos.RemoveAt(index);
				ScopeView.RemoveCursor(index);
			}

			/// <summary>
			/// Detaching the handler before removal keeps the deleted profile from receiving a save
			/// when its flag changes. If the deleted profile was selected, a remaining one is
			/// selected, and its handler loads that profile.
			/// </summary>
			public void RemoveProfile(ProfileInfo profileToDelete)
			{
				if (null == profileToDelete) return;

				profileToDelete.PropertyChanged							-= ProfileIsSelectedProfile_NotifyPropertyChanged;

				var index                                               = ProfileInfos.IndexOf(profileToDelete);
				ProfileInfos.RemoveAt(index);

				if (profileToDelete.IsSelectedProfile && ProfileInfos.Any())
					ProfileInfos.ElementAt(ProfileInfos.Count < index ? index : 0).IsSelectedProfile=true;
			}

			public ParamsInfos				ParamsInfos				{ get { return _paramInfos; } }

			public int						MaxChunkSize			{
				get { return _maxChunkSize; }
				set { if (_maxChunkSize != value) { _maxChunkSize = value; NotifyPropertyChanged(_keyMaxChunkSize); } }
			}

			public bool						IsProgramTriggering		{
				get { return _isProgramTriggering; }
				set { if (_isProgramTriggering != value) { _isProgramTriggering = value; NotifyPropertyChanged(_keyIsProgramTriggering); } }
			}

			public bool						IsTriggering
			{
				get { return _isTriggering; }
				set { if (_isTriggering != value) { _isTriggering = value; NotifyPropertyChanged("IsTriggering"); } }
			}

			public bool						IsExpanded				{
				get { return _isExpanded; }
				set { if (_isExpanded != value) { _isExpanded = value; NotifyPropertyChanged(_keyIsExpanded); } }
			}

			public bool						IsAutoHide				{
				get { return _isAutoHide; }
				set { if (_isAutoHide != value) { _isAutoHide = value; NotifyPropertyChanged(_keyIsAutoHide); } }
			}

			public bool						UseScopeDelay		{
				get { return _useScopeDelay; }
				set
				{
					if (_useScopeDelay != value) {
						_useScopeDelay = value; NotifyPropertyChanged(_keyUseScopeDelay);
						// Trigger position is used only with the delay enabled and negative. For
						// example, a delay of -100 gives true, and 0 gives false. Both setters
						// recompute it.
						SupportsTriggerPosition = UseScopeDelay && ScopeDelay < 0;
					}
				}
			}

			public int						ScopeDelay			{
				get { return _scopeDelay; }
				set
				{
					if (_scopeDelay != value) {
						_scopeDelay = value; NotifyPropertyChanged(_keyScopeDelay);
						SupportsTriggerPosition = UseScopeDelay && ScopeDelay < 0;
					}
				}
			}

			public bool						SupportsTriggerPosition
			{
				get { return _supportsTriggerPosition; }
				set { if (_supportsTriggerPosition != value) { _supportsTriggerPosition = value; NotifyPropertyChanged("SupportsTriggerPosition"); } }
			}

			public bool						SupportsScopeDelayScopeDelayTriggerPos
			{
				get { return _supports_SCOPE_DELAY_SCOPE_TRIGGER_POS; }
			}

			public IList<TraceInfo>			TraceInfos				{ get { return _traceInfos; } }
			public IList<CursorInfo>		CursorInfos				{ get { return _cursorInfos; } }
			public CursorInfo				ScopeTriggerPosCursorInfo	{
				get { return _scopeTriggerPosCursorInfo; } 
				private set { if (value != _scopeTriggerPosCursorInfo) { _scopeTriggerPosCursorInfo = value; NotifyPropertyChanged("ScopeTriggerPosCursorInfo"); } }
			}

			public IList<ProfileInfo>		ProfileInfos			{ get { return _profileInfos; } }
			public ScopeView				ScopeView				{ get { return _control.__ScopeView; } }
			public void						RaiseScopeViewChanged()	{ NotifyPropertyChanged("ScopeView"); }
			public ScopeCaptureSettings		CaptureSettings			{
				get { return _captureSettings; }
				set { if (_captureSettings != value) { _captureSettings = value; NotifyPropertyChanged("CaptureSettings"); } }
			}

			/// <summary>
			/// Throws for an unconfigured trace. Otherwise returns the parameter info's SCOPE
			/// formatting for its context index, or the raw parameter name when there is no info.
			/// </summary>
			public static string ConstructSCOPEParamString(TraceInfo ti)
			{
				if (!ti.IsConfigured) throw new ApplicationException(Localizable.StrTracesNotConfiguredForCapture);
				return ti.ParamInfo != null ? ti.ParamInfo.FormatForSCOPE(ti.ContextIndex) : ti.ParamName;
			}

			public void ToggleCapture()
			{
				SetCapture(!IsTriggering);
			}

			/// <summary>
			/// Sets the requested state, wakes the capture thread, and waits on a cancelable worker
			/// for _eventActivated, up to timeoutMS (-1 waits without limit). Cancellation is
			/// swallowed and other errors are reported. Cancel is cleared afterwards so later
			/// commands run.
			/// </summary>
			public void SetCapture(bool continueCapture, int timeoutMS = -1)
			{
				_continueCapture								= continueCapture;
				_eventActivate.Set();
				try
				{
					_commandContext.Cancel						= false;

					CancelableOperation.ExecuteInThread(oc => _eventActivated.WaitOne(timeoutMS), _commandContext, 500);
				}
				catch (Exception x)
				{
					if (!x.IsCancel())
						MPErrorReport.ReportError(_control, Jalvador.SharedLibrary.Properties.Localizable.StrError, x);
				}

				_commandContext.Cancel						= false;
			}

			public void UpdateSamplesRange()
			{
				CaptureSettings.TriggerRepeatMode				= ScopeView.TriggerRepeatMode;
				CaptureSettings.NumDivisions					= ScopeView.GridCount;

				// Counts capture traces whose lead trace is visible; frozen or block traces are
				// not included.
				CaptureSettings.NumTraces						= TraceInfos.Count(ti => ti.IsCaptureTrace && ti.Trace.LeadTrace.IsVisible);
			}

			/// <summary>
			/// The capture loop shows these as warnings rather than errors.
			/// </summary>
			class CaptureProcWarningException : Exception
			{
				public CaptureProcWarningException(string message) : base(message) { }
				public CaptureProcWarningException(string message, Exception innerException) : base(message) { }
			}

			/// <summary>
			/// Read progress for one block trace. The read address advances by step per sample and
			/// the write position by 1. For example, Init(2, n) with start 100 and step 3 reads
			/// from 106 and writes at 2.
			/// </summary>
			class ChunkInfo
			{
				public readonly TraceInfo	_traceInfo;
				public readonly int			_tableStartAddress;
				public readonly int			_step;
				public int					_nextReadAddress, _nextWriteAddress, _remainingCount;

				public ChunkInfo(TraceInfo traceInfo, int tableStartAddress, int step)
				{
					_traceInfo				= traceInfo;
					_tableStartAddress		= tableStartAddress;
					_step					= step;
				}

				public void Init(int offset, int count)
				{
					_nextReadAddress		= _tableStartAddress + (offset * _step);
					_nextWriteAddress		= offset;
					_remainingCount			= count;
				}
			}

			/// <summary>
			/// EndOfCapture is 0, FetchBlocks 1, FetchSamples and PeriodicUpdate 2, StopActions 3.
			/// </summary>
			private enum Priorities
			{
				EndOfCapture,
				FetchBlocks,
				FetchSamples,
				PeriodicUpdate = FetchSamples,
				StopActions
			}

			/// <summary>
			/// Capture thread. Each wake with capture allowed and none running validates traces,
			/// derives sampling, reserves a TABLE range or sets up FIFO, configures SCOPE and
			/// triggering, signals that capture started, then reads until stopped or, in Single
			/// mode, until one block is complete. A stop request is seen by the inner loop through
			/// CanContinueCapture.
			/// </summary>
			private void CaptureProc()
			{
				try
				{
					var controller										= base.Controller;
					var queue											= controller.CommandQueue;

					IDisposable oc										= null;
					MemoryPipe memoryPipe								= null;
					StreamReader reader									= null;
					SimpleCommunicationsContext ocFIFO					= null;
					ManualResetEvent asyncEvent							= null;
					bool	hasSetDelay									= false;
					int		tableRangeStartAddress						= -1;
					int		currentTableRangeEndAddress					= -1;

					_displayErrorMessages								= 1;
	
					while (_continueCaptureThread)
					{
						try
						{
							_eventActivate.WaitOne();
							// continue still runs the finally block, which sets _eventActivated,
							// so a caller waiting in SetCapture returns.
							if (!CanContinueCapture || IsTriggering)
								continue;

							var scopeView							= ScopeView;
							UpdateSamplesRange();
							// Works on a clone, so settings edited during a capture do not affect
							// this run.
							var scopeCaptureSettings				= CaptureSettings.Clone();

							// configure scopeView.PointsPerDivision & FitToDisplay here
							scopeView.PointsPerDivision				= scopeCaptureSettings.PointsPerDivision;
							scopeView.FitToDisplay					= scopeCaptureSettings.FitToDisplay;

							// Show captured trace from beginning
							scopeView.NormalizedOffset				= 0.0;

							if (_traceInfos.All(ti => !ti.Trace.IsVisible))
								throw new CaptureProcWarningException(Localizable.StrAllTracesAreDisabled);

							if (_traceInfos.Any(ti => ti.Trace.IsLeadTrace && ti.Trace.IsVisible && !ti.HasAllTraces))
								throw new CaptureProcWarningException(Localizable.StrTheLastGroupOfTracesIsNotComplete__);

							var visibleTraces						= _traceInfos.Where(ti => ti.Trace.LeadTrace.IsVisible);
							var badTrace							= visibleTraces.FirstOrDefault(ti => !ti.IsConfigured);
							if (null != badTrace)
								throw new CaptureProcWarningException(string.Format(Localizable.StrTrace_0_IsNotCompletelyConfiguredForCapture, badTrace.Trace.Index + 1));

							int		numActualTableEntriesPerTraceSample;
							double  servoPeriod					= controller.SysVars.ServoPeriod * 0.000001; // convert servoPeriod from microseconds to seconds
							// Table entries per division from the servo period. For example, a
							// 1000 µs servo and 0.5 s per division gives 500 entries.
							int		requestedSampleTableEntries	= (int)(scopeView.TimePerDivision / servoPeriod + 0.5);

							if (requestedSampleTableEntries > scopeCaptureSettings.SamplesPerDivision)
							{
								// Picks the smallest divisor at or above the ceiling that divides
								// exactly. With 500 requested and 100 per division, 5 divides 500,
								// so 100 samples each 5 entries apart. With 520, 6 and 7 fail and
								// 8 succeeds, giving 65 samples per division.
								for (numActualTableEntriesPerTraceSample = (requestedSampleTableEntries + scopeCaptureSettings.SamplesPerDivision - 1) / scopeCaptureSettings.SamplesPerDivision;
									requestedSampleTableEntries % numActualTableEntriesPerTraceSample != 0; ++numActualTableEntriesPerTraceSample) ;// ensure integer value
								scopeCaptureSettings.SamplesPerDivision = requestedSampleTableEntries / numActualTableEntriesPerTraceSample;
							}
							else
							{
								// When the request fits, each sample is one table entry; for
								// example, 50 requested gives 50 samples per division.
								numActualTableEntriesPerTraceSample = 1;
								scopeCaptureSettings.SamplesPerDivision = requestedSampleTableEntries;
							}

							scopeView.ScopeTriggerPosition						= 0;
							ScopeTriggerPosCursorInfo.Cursor.IsVisible			= false;

							// Samples per trace block. samplesPerSecond is, for example, 100
							// samples / 0.5 s = 200.
							int	captureCount				= scopeCaptureSettings.SamplesPerTrace;
							double samplesPerSecond			= scopeCaptureSettings.SamplesPerDivision / scopeView.TimePerDivision;
							ScopeTriggerPosCursorInfo.Cursor.SamplesPerSecond	= samplesPerSecond;
							// configure sample counts in traces
							foreach (var ti in _traceInfos)
							{
								bool	isCaptureTrace			= ti.IsCaptureTrace;
								bool	isTraceFrozen			= IsTraceFrozen(ti);
								var		trace					= ti.Trace;

								// Frozen traces keep their data and sample settings for this run.
								if (!isTraceFrozen)
								{
									trace.SamplesPerBlock		= isCaptureTrace ? captureCount : 0;
									trace.SamplesPerSecond		= isCaptureTrace ? samplesPerSecond : 0;
									trace.NumBuffered			= scopeView.NumBuffered;
									trace.Values.CurrentCycle	= -1;
									trace.Values.Clear();
								}
							}

							// configure block and context captured traces
							var nonCaptureTraces				= visibleTraces.Where(ti => !ti.IsCaptureTrace && !IsTraceFrozen(ti));
							var chunks							= new ChunkInfo[nonCaptureTraces.Count()];
							int ci								= 0;

							foreach (var ti in nonCaptureTraces)
							{
								int ctxIndex					= ti.ContextIndex.Value;
								if (ctxIndex < 0 || ctxIndex >= scopeCaptureSettings.BlockDataRanges.Count)
									throw new CaptureProcWarningException(string.Format(Localizable.StrTABLETrace_0_UsesInvalidBlockIndex_1_, ti.Trace.Index + 1, ctxIndex));

								var xdr							= scopeCaptureSettings.BlockDataRanges[ctxIndex];
								ti.Trace.SamplesPerBlock		= xdr.Count;
				
								var tc							= new ChunkInfo(ti, xdr.StartAddress, xdr.Step);
								tc.Init(0, xdr.Count);

								chunks[ci ++]					= tc;
							}

							var capturingTraces 				= visibleTraces.Where(ti => ti.IsCaptureTrace).ToArray();
							var capturingTracesCount			= capturingTraces.Length;
							bool isSingleMode					= _canUseAutoReArm && scopeCaptureSettings.UseAutoReArm;
							bool useFIFO						= _isCaptureUsingFIFO = scopeCaptureSettings.UseFIFO;
							string fifoName						= scopeCaptureSettings.FIFOName;

							// TABLE mode only: block ranges go back on the exclusion list, then
							// the sample range is either allocated automatically or the fixed
							// start is checked again. The end address is inclusive; start 1000 and
							// size 400 give 1399.
							if (!useFIFO)
							{
								// configure capture range in table only when table is used
								scopeCaptureSettings.AddBlockRangesToGlobalExcludeList();

								int tableRangeSize			= scopeCaptureSettings.SamplesDataRangeSize;
								if (scopeCaptureSettings.IsAutoSamplesDataRangeStartAddress)
								{
									tableRangeStartAddress					= TableRangeHeap.Instance.ProtectOrGetStartIndexOfRange(tableRangeSize, true);
									if (tableRangeStartAddress < 0)
										throw new ApplicationException(Jalvador.SharedLibrary.Properties.Localizable.StrUnableToAllocateTABLERangeForDataCapture_);
								}
								else
								{
									tableRangeStartAddress = scopeCaptureSettings.SamplesDataRangeStartAddress;
									if (!TableRangeHeap.Instance.CheckIfAvailable(tableRangeStartAddress, tableRangeSize, true))
									{
										// Cleared before throwing, so the finally block does not
										// release a range this run never reserved.
										tableRangeStartAddress = -1;
										throw new ApplicationException(Jalvador.SharedLibrary.Properties.Localizable.StrInvalidOrOverlappingTABLERangeSelectedForDataCapture_);
									}
								}

								currentTableRangeEndAddress				= tableRangeStartAddress + tableRangeSize - 1;
							}

							// SCOPE, the lock and triggering are set up only when there are
							// capture traces; block-only runs just read chunks.
							if (capturingTracesCount > 0)
							{
								if (capturingTracesCount > _maxCaptureTraces)
									throw new CaptureProcWarningException(string.Format(Localizable.StrCurrentlyThereAre_0_ActiveCaptureTraces___,
										capturingTracesCount, _maxCaptureTraces, (capturingTracesCount - _maxCaptureTraces)));

								// The lock is shared with other tools; 0 means SCOPE is already
								// taken.
								_scopeLockId							= ScopeLock.GetLock();
								if (_scopeLockId == 0)
									throw new CaptureProcWarningException(Jalvador.SharedLibrary.Properties.Localizable.StrSCOPEFunctionalityIsAlreadyInUseByOtherTool);

								// The delay is sent only in Single mode with the feature present.
								// hasSetDelay makes the finally block set SCOPE_DELAY back to 0.
								if (_supports_SCOPE_DELAY_SCOPE_TRIGGER_POS && UseScopeDelay && scopeView.TriggerRepeatMode==TriggerRepeatMode.Single)
								{
									hasSetDelay							= true;
									_control.UpdateScopeDelay();
									var info_SCOPE_DELAY				= new SystemVariable.Info_t("SCOPE_DELAY") { value = ScopeDelay.ToString() };
									var x								= SystemVariable.ExecuteSet(queue, info_SCOPE_DELAY, _commandContext);
									if (!x) throw new ApplicationException(Localizable.StrFailedToSetSCOPE_DELAY + ": " + _commandContext.Error.ErrorString);
								}

								// SCOPE is switched off first to clear any previous state.
								if (!SCOPE.ExecuteOff(queue, _commandContext))
										throw new ApplicationException(Localizable.StrFailedToClearScopeState + ": " + _commandContext.Error.ErrorString);


								var iSCOPEParamStrings				= capturingTraces.Select(ti => ConstructSCOPEParamString(ti));
								var countSamples					= captureCount * capturingTracesCount;
								// For example, 1000 samples and 2 traces give 2000 * 16 * 4 =
								// 128000. The memory pipe is four times that size.
								int fifoSize						= countSamples * 16 /*sizeof(double)*/ * 4/*add 300%*/;
								var scopeInfo						= useFIFO ?
									new SCOPE.Info_t(numActualTableEntriesPerTraceSample, fifoName, fifoSize, captureCount, iSCOPEParamStrings.ToArray())
									:
									new SCOPE.Info_t(numActualTableEntriesPerTraceSample, tableRangeStartAddress, currentTableRangeEndAddress, iSCOPEParamStrings.ToArray());

								if (!SCOPE.ExecuteOn(queue, ref scopeInfo, _commandContext))
									throw new ApplicationException(Localizable.MsgFailedToInitializeCaptureSession + ": " + _commandContext.Error.ErrorString);

								if (useFIFO)
								{
									oc								= controller.OpenCapability(CommunicationsCapability_t.text_file_loader, _commandContext);
									memoryPipe						= new MemoryPipe(fifoSize * 4);
									reader							= new StreamReader(memoryPipe.Receiver);
									ocFIFO							= new SimpleCommunicationsContext();
									asyncEvent						= new ManualResetEvent(false);

									// Streams FIFO text from the controller into
									// memoryPipe.Sender; reader consumes it from the receiving
									// end.
									if (!controller.TextFileLoader(memoryPipe.Sender, TextFileLoaderProtocol.transfer_mc_area.tm_mc_area_din, fifoName, TextFileLoaderProtocol.transfer_protocol.tm_protocol_remcom, false, 0, false, false, 0, 
									TextFileLoaderProtocol.transfer_direction.tm_direction_controller_to_pc, _supports_SCOPE_FIFO_ALLOWS_SEND_BACK_CHAR, ocFIFO, asyncEvent))
										throw new ApplicationException(Localizable.StrFailedToInitiateScopeDataTransfer + ": " + _commandContext.Error.ErrorString);
								}

								// Trigger data collection via hardware:
								if (!IsProgramTriggering)
								{
									// Skipped entirely under program triggering, where the
									// controller program starts data collection.
									if (_canUseAutoReArm)
									{
										// Re-arm is off (0) in Single trigger mode, or when auto
										// re-arm is unused in TABLE mode; otherwise on. For
										// example, FIFO with Continuous gives 1.
										int onOff						= (!isSingleMode && !useFIFO || scopeView.TriggerRepeatMode == TriggerRepeatMode.Single) ? 0:1;
										if (!TRIGGER.ExecuteAutoReArm(queue, onOff, _commandContext))
											throw new ApplicationException(Localizable.StrFailedToTriggerTheController + ": " + _commandContext.Error.ErrorString);
									}
									else
									{
										if (!TRIGGER.Execute(queue, _commandContext))
											throw new ApplicationException(Localizable.StrFailedToTriggerTheController + ": " + _commandContext.Error.ErrorString);
									}
								}
							}

							// Set on this thread. The posted InvalidateRequerySuggested makes the
							// UI re-query CanExecute states.
							IsTriggering							= true;
							_control.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(CommandManager.InvalidateRequerySuggested));
							// signal that capture started
							_eventActivated.Set();

							// lastCapturedPos counts samples per trace already stored in the
							// current block. The cycle fields track SCOPE_CYCLE_COUNT across
							// blocks.
							int						lastCapturedPos			= 0;
							bool					lastCycleSet			= false;
							int						lastCycle				= -1;
							bool					cycling					= false;
							int						firstCycle				= -1;
							bool					doTableCaptures			= capturingTracesCount > 0;
							bool					doChunks				= chunks.Length > 0;

							double?[]				capturedValues			= null;
							string					buffer					= null;

							while (CanContinueCapture && (doTableCaptures || doChunks))
							{
								if (doTableCaptures)
								{
									if (useFIFO)
									{
										// Takes whatever text has arrived; with none, it sleeps 1
										// ms and polls again.
										var s							= reader.ReadToEnd();

										if (string.IsNullOrEmpty(s))
										{
											System.Threading.Thread.Sleep(1);
											continue;
										}

										buffer							+= s;

										if (string.IsNullOrWhiteSpace(buffer))
										{
											System.Threading.Thread.Sleep(1);
											continue;
										}

										// Splits on '\r' and keeps the last, possibly partial,
										// piece for the next pass. For example, "1,2\r3,4\r5,"
										// gives 2 complete lines and leaves "5," buffered.
										var lines							= buffer.Split('\r');
										var numLines						= lines.Length -1;
										buffer								= lines[numLines];

										if (numLines == 0)
											continue;

										// capturedValues is trace-major: trace t's value for line
										// c is at t * numLines + c.
										var count							= numLines * capturingTracesCount;

										if (null == capturedValues || capturingTraces.Length < count)
											Array.Resize(ref capturedValues, count);

										for (int i = 0; i < count; ++ i)
											capturedValues[i]				= default(double?);

										for (int c = 0; c < numLines; ++ c)
										{
											var line						= lines[c];

											// Drops everything up to a '\n', such as the line feed
											// left from a CR LF pair.
											var commaP						= line.IndexOf('\n');

											if (commaP >= 0)
												line						= line.Substring(commaP+1);

											var data						= line.Split(',');

											// Lines with the wrong field count, and fields that
											// fail to parse, stay null.
											if (data.Length == capturingTracesCount)
												for (int t = 0; t < capturingTracesCount; ++ t)
												{
													double	value;
													if (double.TryParse(data[t], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out value))
														capturedValues[(t * numLines) + c]		= value;
												}
										}

										// For example, captureCount 100, lastCapturedPos 90 and 25
										// new lines give overflow 15 and payload 10. Ten values
										// finish the block, it is pushed to history, and 15 start
										// the next block, so lastCapturedPos becomes 15.
										int	overflow							= lastCapturedPos + numLines - captureCount;
										int payloadCount						= captureCount - lastCapturedPos;

										for (int t = 0; t < capturingTracesCount; ++ t)
										{
											var ti							= capturingTraces[t];
											if (!IsTraceFrozen(ti))
											{
												int	offset						= t * numLines;
												ti.ProcessData(capturedValues, offset, numLines);
												if (overflow > 0)
													ti.Trace.Values.SetActiveRange(capturedValues, offset, lastCapturedPos, payloadCount);
												else
													ti.Trace.Values.SetActiveRange(capturedValues, offset, lastCapturedPos, numLines);
											}
										}

										if (overflow > 0)
										{
											int	offset							= payloadCount;
											do
											{
												// When the overflow spans more than a whole block,
												// each pass fills at most one block.
												var lineLength					= Math.Min(overflow, captureCount);

												for (int t = 0; t < capturingTracesCount; ++ t)
												{
													var ti						= capturingTraces[t];
													if (!IsTraceFrozen(ti))
													{
														var	tvs						= ti.Trace.Values;
														tvs.PushValuesToHistory(ScopeView.TriggerRepeatMode == TriggerRepeatMode.Continuous);
														int	textOffset				= t * numLines + offset;
														tvs.SetActiveRange(capturedValues, textOffset, 0, lineLength);
													}
												}

												if (overflow > captureCount)
												{
													overflow -= captureCount;
													offset += captureCount;
												}
												else
												{
													lastCapturedPos					= overflow;
													overflow						= 0;
												}

											} while (overflow > 0);
										}
										else
										{
											lastCapturedPos							+= numLines;
										}

										// In Single mode, reading stops once one full block has
										// arrived.
										if (ScopeView.TriggerRepeatMode == TriggerRepeatMode.Single && lastCapturedPos >= captureCount)
											doTableCaptures							= false;
									}
									else
									{
										// TABLE polling. newAction reads rows
										// lastCapturedPos..newPos-1 for every non-frozen capture
										// trace in one TABLEVALUES request, then stores them.
										TABLEVALUES.RangeNullableDouble_t[]	currentCaptureRanges = null;
										bool[]			traceFrozenState	= new bool[capturingTracesCount];
										int				scopeTriggerPos		= 0;
									
										Action<int>		newAction			= newCapturePos_ =>
										{
											if (newCapturePos_ > lastCapturedPos)
											{
												if (SupportsTriggerPosition)
												{
													ScopeView.ScopeTriggerPosition	= scopeTriggerPos;
													if (scopeTriggerPos > 0)
													{
														ScopeTriggerPosCursorInfo.Cursor.IsVisible	= true;
														ScopeTriggerPosCursorInfo.Cursor.Position	= (double)scopeTriggerPos / samplesPerSecond;
													}
												}

												// Read results from table:
												for (int i = 0; i < capturingTracesCount; ++i)
													traceFrozenState[i]					= IsTraceFrozen(capturingTraces[i]);

												var blockSizeForAllTraces				= newCapturePos_ - lastCapturedPos;
												var captureTracesCount					= traceFrozenState.Count(tfs => !tfs);
												Array.Resize(ref currentCaptureRanges, captureTracesCount);

												// Resize Chomk for reading new incoming data from controller
												var	bufferSize							= (newCapturePos_ - lastCapturedPos) * capturingTracesCount;
												if (null == capturedValues || capturedValues.Length < bufferSize)
													Array.Resize(ref capturedValues, bufferSize);

												for (int i = 0, currentCaptureTraceIndex = 0; i < capturingTracesCount; ++i)
												{
													if (!traceFrozenState[i])
													{
														var trace							= capturingTraces[i].Trace;

														// If the cycle moved since these buffers were last
														// aligned, they are shifted to the latest cycle
														// before new rows are stored.
														if (_supportsCycle && lastCycleSet && trace.Values.CurrentCycle != lastCycle)
														{
															var	rowOffset					= trace.Values.CurrentCycle;

															trace.Values.CurrentCycle		= lastCycle;
															trace.Values.ShiftBuffers(rowOffset, lastCycle, ScopeView.TriggerRepeatMode == TriggerRepeatMode.Continuous);
														}

														// A block size or rate different from this run's
														// resets the trace's stored values.
														if (trace.SamplesPerBlock != captureCount ||
															trace.SamplesPerSecond != samplesPerSecond)
														{
															trace.SamplesPerBlock		= captureCount;
															trace.SamplesPerSecond		= samplesPerSecond;
															trace.Values.Clear();
														}

														// Trace i's rows start at start + i * captureCount,
														// counting frozen traces as well. For example, start
														// 1000, captureCount 500, trace 1, positions
														// 120..199 give rows 1620..1699.
														int	tableRowOffset				= tableRangeStartAddress + i * captureCount;
														currentCaptureRanges[currentCaptureTraceIndex]	
														= new TABLEVALUES.RangeNullableDouble_t
															(tableRowOffset + lastCapturedPos, tableRowOffset + newCapturePos_ - 1, capturedValues, currentCaptureTraceIndex * blockSizeForAllTraces);
														++currentCaptureTraceIndex;
													}
												}

												if (null != currentCaptureRanges && currentCaptureRanges.Length > 0)
												{
													if (!TABLEVALUES.Execute(controller.CommandQueue, currentCaptureRanges, _commandContext))
														throw new ApplicationException(Jalvador.SharedLibrary.Properties.Localizable.StrFetchingTableDataFailed);
												}

												for (int i = 0, currentCaptureTraceIndex = 0; i < capturingTracesCount; ++i)
												{
													if (!traceFrozenState[i])
													{
														var ti								= capturingTraces[i];
														ti.ProcessData(capturedValues, currentCaptureTraceIndex * blockSizeForAllTraces, blockSizeForAllTraces);
														ti.Trace.Values.SetActiveRange(capturedValues, currentCaptureTraceIndex * blockSizeForAllTraces, lastCapturedPos, blockSizeForAllTraces);
														++currentCaptureTraceIndex;
													}
												}

												lastCapturedPos							= newCapturePos_;
											}
										};

										// Check position and if changed then get new data
										int		currentPosValid							= GetCurrentScopePos(_commandContext, out int currentPos, out scopeTriggerPos);
										// Repeat modes depend on the cycle count; without it,
										// capture stops with an error.
										if (ScopeView.TriggerRepeatMode != TriggerRepeatMode.Single)
										{
											if (!_supportsCycle)
											{
												_continueCapture						= false;	// NOTE: This will now stop capturing
												throw new ApplicationException("Current firmware version does not support multi capture mode.");
											}

											// A block that just completed may already report the
											// next cycle. Treating it as the previous one lets its
											// last rows be read; for example, lastCycle 4, full
											// block, cycle 5 becomes 4.
											if (lastCycleSet && currentPosValid == captureCount && currentPos == lastCycle + 1)
												currentPos								= lastCycle;

											bool cycleChanged							= false;

											// With auto re-arm or program triggering, a higher
											// cycle starts a new block. A partly read previous
											// block, other than the first, is read to captureCount
											// before restarting at 0.
											if (isSingleMode || IsProgramTriggering)
											{
												// in FW for continuous SCOPE_CYCLE_COUNT is always set to 0
												if (!lastCycleSet || currentPos > lastCycle)
												{
													if (lastCycleSet && cycling && lastCycle != firstCycle && currentPos == lastCycle + 1 && lastCapturedPos < captureCount)
														newAction(captureCount);

													lastCapturedPos						= 0;
													cycleChanged						= true;
												}
											}
											else if (!lastCycleSet || currentPos > lastCycle)
												cycleChanged							= true;

											// On a new cycle, buffers are shifted if their cycle
											// differs, otherwise the finished block is pushed to
											// history.
											if (cycleChanged)
											{
												lastCycle								= currentPos;
												lastCycleSet							= true;
												if (!cycling)
												{
													cycling								= true;
													firstCycle							= lastCycle;
												}

												for (int i = 0; i < capturingTracesCount; ++i)
												{
													var ti								= capturingTraces[i];
													var trace							= ti.Trace;
													if (!IsTraceFrozen(ti))
													{
														if (trace.Values.CurrentCycle != currentPos)
														{
															var	rowOffset				= trace.Values.CurrentCycle;

															trace.Values.CurrentCycle	= currentPos;
															trace.Values.ShiftBuffers(rowOffset, currentPos, ScopeView.TriggerRepeatMode == TriggerRepeatMode.Continuous);
														}
														else
														{
															trace.Values.PushValuesToHistory(ScopeView.TriggerRepeatMode == TriggerRepeatMode.Continuous);
														}
													}
												}
											}
										}

										// Reads any rows written since the last poll.
										newAction.Invoke(currentPosValid);

										// A full block ends Single mode. Plain hardware triggering
										// re-arms with TRIGGER until the result is 0 or the
										// operation is cancelled, starting the next block at 0.
										if (currentPosValid >= captureCount)
										{
											if (ScopeView.TriggerRepeatMode != TriggerRepeatMode.Single)
											{
												// Resume the table based capture:
												if (!isSingleMode && !IsProgramTriggering)
												{
													lastCapturedPos					= 0;

													// Trigger data collection
													do
													{
														// NOTE: if the COBRA or whatever timed out, re-arm the trigger:
														int	reArmResult				= 0;
														if (!TRIGGER.Execute(controller.CommandQueue, out reArmResult, _commandContext))
															throw new ApplicationException(Localizable.StrFailedToTriggerTheController);
														if (reArmResult == 0)
															break;

													} while (!_commandContext.Cancel);
												}
											}
											else
											{
												doTableCaptures							= false;
											}
										}
									}
								}

								// Block traces are read interleaved with sampling, up to
								// _maxChunkSize samples per trace each pass.
								doChunks							= chunks.Any(tc => tc._remainingCount > 0);
								if (doChunks)
								{
									foreach (var tc in chunks)
									{
										if (!CanContinueCapture)
											break;

										ProcessDataChunk(tc, _maxChunkSize);
									}
								}
							}
						}
						catch (Exception x)
						{
							// Errors are posted to the UI thread: warnings for validation
							// failures, error reports otherwise. They are suppressed while
							// _displayErrorMessages is 0.
							if (_displayErrorMessages > 0)
								_control.Dispatcher.BeginInvoke(new Action(() =>
								{
									if (x is CaptureProcWarningException)
										MPErrorReport.DisplayWarning(_control, Localizable.StrCaptureFailed, x);
									else
										MPErrorReport.ReportError(_control, Localizable.StrCaptureFailed, x);
								}));
						}
						finally
						{
							// restore TableRangeHeap:
							if (tableRangeStartAddress >= 0)
							{
								// Releases the sample range reserved for this run and resets the
								// markers to -1, so the next run starts clean.
								if (TableRangeHeap.Instance.CheckShouldBeRemoved(tableRangeStartAddress, currentTableRangeEndAddress, true))
									TableRangeHeap.Instance.RemoveRange(tableRangeStartAddress, currentTableRangeEndAddress);

								tableRangeStartAddress = currentTableRangeEndAddress = -1;
							}

							// restore system state:
							if (_scopeLockId != 0)
							{
								// SCOPE is turned off only when this run holds the lock.
								ScopeLock.ReleaseLock(_scopeLockId);
								_scopeLockId					= 0;

								SCOPE.ExecuteOff(base.Controller.CommandQueue, _commandContext);
							}

							if (null != ocFIFO)
							{
								// FIFO cleanup runs only when the transfer was started.
								if (null != asyncEvent)
								{
									controller.AbortTextFileLoader();
									ocFIFO							= null;
									asyncEvent						= null;
									if (null != reader)
									{
										reader.Dispose();
										reader						= null;
									}
									if (null != memoryPipe)
									{
										memoryPipe					= null;
									}
								}
							}

							if (null != oc)
							{
								oc.Dispose();
								oc								= null;
							}

							// restore SCOPE_DELAY if changed:
							if (hasSetDelay)
							{
								hasSetDelay							= false;
								var info_SCOPE_DELAY				= new SystemVariable.Info_t("SCOPE_DELAY") { value = "0" };
								SystemVariable.ExecuteSet(queue, info_SCOPE_DELAY, _commandContext);
							}

							// signal that capture has ended
							if (IsTriggering)
							{
								IsTriggering						= false;
								_control.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(CommandManager.InvalidateRequerySuggested));
							}

							// Always set, so SetCapture waiters return whether the start failed or
							// the capture ended.
							_eventActivated.Set();
						}
					}
				}
				catch (ThreadAbortException) { /*Ignore */}
				catch (Exception x) 
				{
					// A ThreadAbortException from OnHibernate is ignored. Any other failure
					// outside the loop ends the thread after logging.
					Logger.LogMessage(LogMessageType.Error, string.Concat(Localizable.StrAsynchronousCaptureFailed_, x.Message), x);
				}
			}

			private bool CanContinueCapture
			{
				// Capture goes on only while it is requested, the thread is alive, and no cancel
				// is pending.
				get { return _continueCapture && _continueCaptureThread && !_commandContext.Cancel; }
			}

			private bool IsTraceFrozen(TraceInfo trace)
			{
				// Frozen state is taken from the lead trace, so a whole trace group freezes
				// together.
				return trace.Trace.LeadTrace.IsFrozen;
			}

			/// <summary>
			/// Requests SCOPE_POS, plus the cycle count and trigger position when supported, in one
			/// ExecuteGet. A non-numeric reply throws. Without support, the cycle is -1 and the
			/// trigger position 0.
			/// </summary>
			private int GetCurrentScopePos(ICommunicationsContext context, out int newCycle, out int scopeTriggerPosition)
			{
				_infos.Clear();
				_infos.Add(_infoSCOPE_POS);
				if (_supportsCycle)
					_infos.Add(_infoSCOPE_CYCLE_COUNT);

				if (SupportsTriggerPosition)
					_infos.Add(_infoTRIGGER_SCOPE_POS);

				if (!SystemVariable.ExecuteGet(base.Controller.CommandQueue, _infos.ToArray(), null, 0, context))
					throw new ApplicationException(Localizable.MsgFailedPollingForNewValues);

				scopeTriggerPosition							= 0;

				if (SupportsTriggerPosition && !int.TryParse(_infoTRIGGER_SCOPE_POS.value, out scopeTriggerPosition)) 
					throw new ApplicationException(Localizable.StrPollingForNewValuesReturnedBadResult);
				
				newCycle										= -1;

				if (_supportsCycle && !int.TryParse(_infoSCOPE_CYCLE_COUNT.value, out newCycle)) 
					throw new ApplicationException(Localizable.StrPollingForNewValuesReturnedBadResult);

				int r;
				if (!int.TryParse(_infoSCOPE_POS.value, out r)) 
					throw new ApplicationException(Localizable.StrPollingForNewValuesReturnedBadResult);
				return r;
			}

			/// <summary>
			/// Reads up to maxCaptures samples for one block trace: contiguous rows when step is 1,
			/// a strided TABLE read otherwise. For example, start 100, step 4, 10 remaining,
			/// maximum 8 reads 100, 104 … 128, then the next call reads 2 from 132. Returns false
			/// when the trace is already complete.
			/// </summary>
			private bool ProcessDataChunk(ChunkInfo chunkInfo, int maxCaptures)
			{
				var traceInfo		= chunkInfo._traceInfo;
				var nextReadAddress	= chunkInfo._nextReadAddress;
				var nextWriteAddress= chunkInfo._nextWriteAddress;
				var remainingCount	= chunkInfo._remainingCount;
				var step			= chunkInfo._step;

				if (remainingCount <= 0)
					return false;

				var chunkLength		= Math.Min(remainingCount, maxCaptures); // number of samples to write at once
				if (null == _chunk || _chunk.Length < chunkLength)
					Array.Resize(ref _chunk, chunkLength);
				int	beginAddress	= nextReadAddress;
				int endAddress		= beginAddress + chunkLength-1;
				if (step == 1)
				{
					// Read a 'continuous' set of rows from the variable table:
					if (!TABLEVALUES.Execute(base.Controller.CommandQueue, new TABLEVALUES.RangeNullableDouble_t(beginAddress, endAddress, _chunk, 0), _commandContext))
						throw new ApplicationException(Jalvador.SharedLibrary.Properties.Localizable.StrFetchingTableDataFailed);
				}
				else
				{
					// Read a 'sparse' (e.g. colums of incoming 2D array) set of rows from the table:
					if (!TABLE.ExecuteGet(base.Controller.CommandQueue, new TABLE.RangeGet_t(nextReadAddress, chunkLength, step, -1), _chunk, _commandContext))
						throw new ApplicationException(Jalvador.SharedLibrary.Properties.Localizable.StrFetchingTableDataFailed);
				}

				traceInfo.ProcessData(_chunk, 0, chunkLength);
				traceInfo.Trace.Values.SetActiveRange(_chunk, 0, nextWriteAddress, chunkLength);

				chunkInfo._nextReadAddress					+= chunkLength * step;
				chunkInfo._nextWriteAddress					+= chunkLength;
				chunkInfo._remainingCount					-= chunkLength;
				return true;
			}

			internal void ResetAllSettings()
			{
				if (IsTriggering) return;
				
				// An empty ScopeSettings element becomes a single "Profile 0" in FromXML.
				FromXML(new XElement(_keyScopeSettings), false);
			}

			internal void ExportSettingsToFile(string fileName)
			{
				var element	=	new XElement(_keyScopeSettings);
				ToXml(element, false);
				element.Save(fileName);
			}

			internal void ImportSettingsFromFile(string fileName)
			{
				if (IsTriggering) return;

				var doc		=	XElement.Load(fileName);
				FromXML(doc, false);
			}

			internal void SaveSettingsToProfile(ProfileInfo profileInfo)
			{
				// Snapshot of the live state as a Profile element named after the profile.
				var element								=	new XElement(_keyProfile, new XAttribute(_keyProfileName, profileInfo.Name), CurrentProfileSettingsToXml());
				profileInfo.SaveProfileInfoSettings(element);
			}

			/// <summary>
			/// Arms or disarms the capture when controller text contains "%[User] SCOPE ARM" or
			/// "... DISARM", ignoring case. The length checks equal the pattern lengths, 17 and 20.
			/// The work goes to the thread pool, so this callback is not blocked while waiting up
			/// to 1 s for _eventActivated.
			/// </summary>
			private void OnController_AsyncMessage(IController sender, string eventMsg)
			{
				int len = eventMsg.Length;
				// Arm or disarm acquisition if user enters one of the user keywords: "SCOPE ARM" or "SCOPE DISARM"
				if (len >= 17 && eventMsg.IndexOf("%[User] SCOPE ARM", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					Logger.LogMessage(LogMessageType.Info, Localizable.StrArmingScopeToolViaChannel_9);
					if (!IsTriggering)
					{
						ThreadPool.QueueUserWorkItem(_ =>
						{
							_continueCapture							= true;
							_eventActivate.Set();
							if (!_eventActivated.WaitOne(1000))
								Logger.LogMessage(LogMessageType.Error, Localizable.StrArmingScopeToolViaChannel_9TimedOut);
						});
					}
				}
				if (len >= 20 && eventMsg.IndexOf("%[User] SCOPE DISARM", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					Logger.LogMessage(LogMessageType.Info, Localizable.StrDisarmingScopeToolViaChannel_9);
					if (IsTriggering)
					{
						ThreadPool.QueueUserWorkItem(_ =>
						{
							_continueCapture							= false;
							_eventActivate.Set();

							if (!_eventActivated.WaitOne(1000))
								Logger.LogMessage(LogMessageType.Error, Localizable.StrDisarmingScopeToolViaChannel_9TimedOut);
						});
					}
				}
			}

			#endregion
		}
	}
	#pragma warning restore 419
}
