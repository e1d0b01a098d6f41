/*
 * Implements the built-in functions that expressions can call: deleting, reading and writing
 * remote files, opening the connect and options windows, moving a control to a new parent at
 * runtime, listing pages, splitting strings into elements, checking for exported properties and
 * local functions, and reading or setting the system date and time. It also holds LocalVariable, a
 * typed data point that backs a component's custom variables. Most function classes derive from
 * FuncCall1, FuncCall2 or FuncCall3 and override Calculate. Calculate refreshes the cached
 * arguments through UpdateParamNValue and reads them from _lastParamNValue. An invalid operand
 * usually becomes TGD.UndefinedValue or a default. LocalVariable raises its session id on each
 * real change, then notifies its listeners and runs its resolved change actions.
 */
using System;
using System.Text;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Jalvador.HMIClient;

namespace Jalvador.HMI.Support
{
	#region class FuncFileDelete
	/// <summary>
	/// lcDeleteFile: deletes the file named by its one argument, relative to the shared flash root,
	/// and returns whatever FileSupport.DeleteFile reports.
	/// </summary>
	internal class FuncDELETE_FILE : FuncCall1
	{
		public FuncDELETE_FILE(IDataPoint param1) : base(param1) 
		{
		}

		protected override bool NeedUpdate
		{
			get
			{
				// Overridden bacause the result may change at any time
				// beyond MachTalk session.
				
				return true;
			}
		}

		protected override object Calculate()
		{
			// The cached argument must be refreshed before it is checked; otherwise
			// _lastParam1Value could still hold the previous call's value.
			UpdateParam1Value();

			// An invalid operand and an empty name both end in TGD.UndefinedValue, so no delete is
			// tried without a file name.
			string fileName = ExprParser.IsValidOperand(_lastParam1Value)? 
				_lastParam1Value.ToString() : string.Empty; 
			if(string.IsNullOrEmpty(fileName))
				return TGD.UndefinedValue;

			// The name is passed on as given, with SharedEnvironment.Instance.FlashRoot as the
			// base directory; the result of the delete becomes the function's value.
			return FileSupport.DeleteFile(SharedEnvironment.Instance.FlashRoot, fileName);
		}

		public override Type ValueType
		{ 
			get { return typeof(string); } 
		}

		public override string Description
		{ 
			get{ return string.Format("Function call: lcDeleteFile({0})", Param1Expr.Description); } 
		}
	}
	#endregion // class FuncFileDelete

	#region class FuncFileReadText

	/// <summary>
	/// lcFileReadText: downloads the remote file named by its argument to a temporary local copy
	/// and returns the whole content, decoded as UTF-8.
	/// </summary>
	internal class FuncFILE_READ_TEXT : FuncCall1
	{
		public FuncFILE_READ_TEXT(IDataPoint param1Expr) : base(param1Expr)
		{}

		protected override object Calculate()
		{
			try
			{
				int         sessionID;
				// The argument is read straight from Param1Expr, not through the cached
				// UpdateParam1Value path, and the session id is discarded. A missing expression or
				// a null value leaves remoteFileName null, and the call then yields
				// TGD.UndefinedValue.
				object      param1Value = 
					Param1Expr != null ? Param1Expr.GetValue(out sessionID) : null;
				
				string      remoteFileName = 
					param1Value != null ? param1Value.ToString() : null;

				if(remoteFileName != null)
				{
					// The using block disposes the download object when reading ends, even if
					// reading throws, so the local copy is used only within this call.
					using(TempRemoteDownload download = 
							  new TempRemoteDownload(remoteFileName))
					{
						if(download.Succeeded)
						{
							// The reader is opened and closed inside the download's scope, while
							// LocalFileName still refers to the downloaded copy.
							using(System.IO.StreamReader reader =
									  new System.IO.StreamReader(download.LocalFileName, System.Text.Encoding.UTF8))
								return reader.ReadToEnd();
						}

						// The catch below turns this exception, and any download or read error,
						// into TGD.UndefinedValue. A failed download and a missing name therefore
						// give the same result.
						throw new TGDRuntimeException(null, "Failed to download file " + remoteFileName);
					}
				}
			}
			catch
			{
				//do nothing currently
			}

			return TGD.UndefinedValue;
		}

		public override Type ValueType
		{
			get { return typeof(string); }
		}

		public override string Description
		{
			get
			{
				return string.Format("Function call: lcFileReadText({0})", 
					Param1Expr != null? Param1Expr.Description : string.Empty);
			}
		}
	}
	#endregion // class FuncFILE_READ_TEXT

	#region class FuncFileWriteText

	/// <summary>
	/// lcFileWriteText(name, text[, programType]): uploads the text as the remote file with the
	/// given name and returns whether the upload succeeded.
	/// </summary>
	internal class FuncFILE_WRITE_TEXT : FuncCall3
	{
		public FuncFILE_WRITE_TEXT(IDataPoint param1Expr, IDataPoint param2Expr, IDataPoint param3Expr) : base(param1Expr, param2Expr, param3Expr)
		{}

		protected override object Calculate()
		{
			try
			{
				int         sessionID;

				// All three arguments are read directly from their expressions. A missing
				// expression gives null, and the session id out value is overwritten each time and
				// not used.
				object      param1Value = 
					Param1Expr != null ? Param1Expr.GetValue(out sessionID) : null;

				object      param2Value = 
					Param2Expr != null ? Param2Expr.GetValue(out sessionID) : null;

				object      param3Value = 
					Param3Expr != null ? Param3Expr.GetValue(out sessionID) : null;

				string      remoteFileName = 
					param1Value != null ? param1Value.ToString() : null;

				// A null text argument becomes an empty string, so an upload is still tried, with
				// empty content.
				string      text = 
					param2Value != null ? param2Value.ToString() : string.Empty;

				// A valid third operand is converted to ProgramType with the invariant culture;
				// otherwise ProgramType.basic is used. An exception from the conversion reaches
				// the catch and yields false.
				Jalvador.TECP.TECPClient.ProgramType programType = (Jalvador.TECP.TECPClient.ProgramType)(ExprParser.IsValidOperand(param3Value) ?
					ObjectFactory.ChangeType(param3Value, typeof(Jalvador.TECP.TECPClient.ProgramType), System.Globalization.CultureInfo.InvariantCulture, true) :
					Jalvador.TECP.TECPClient.ProgramType.basic); //default ProgramType.BasicText

				// Without a file name nothing is uploaded and the result is TGD.UndefinedValue,
				// not false.
				if(remoteFileName != null)
				{
					using(TempRemoteUpload upload = 
							  new TempRemoteUpload(remoteFileName,programType,text))
					{
						// The upload object is disposed after its Succeeded flag has been read and
						// boxed through BoxedBool.
						return BoxedBool.Box(upload.Succeeded);
					}
				}
			}
			catch
			{
				// Any exception, whether from argument evaluation, conversion or the upload, is
				// reported as false.
				return BoxedBool.False;
			}

			return TGD.UndefinedValue;
		}

		public override Type ValueType
		{
			get { return typeof(string); }
		}

		public override string Description
		{
			get
			{
				return
					string.Format("Function call: lcFileWriteText({0},{1})", 
						Param1Expr != null? Param1Expr.Description : null,
						Param2Expr != null? Param2Expr.Description : null);
			}
		}
	}
	#endregion // class FuncFileWriteText

	#region class FuncDISPLAY_CONNECT
	/// <summary>
	/// lcDisplayConnect function.
	/// </summary>
	internal class FuncDISPLAY_CONNECT : IDataPoint, IDisposable, ITGDResolvable
	{
		/// <summary>
		/// lcDisplayConnect(): takes no arguments, and calling GetValue opens the connect UI on the
		/// main window.
		/// </summary>
		public FuncDISPLAY_CONNECT()
		{}

		#region IDataPoint overrides
		/// <summary>
		/// Gets the value of data point as of 
		/// when this method is called
		/// </summary>
		/// <param name="sessionID">To be filled up with the current value session id.
		/// It should be bumped up by 1 when data value changes. Refreshers compare the
		/// current data value session id with their last known value and update accordingly.
		/// </param>
		/// <returns>Current value</returns>
		public object GetValue(out int sessionID)
		{
			// The session id is the constant 1 from SessionID; the value returned is always
			// TGD.UndefinedValue.
			sessionID = SessionID;
			try
			{
				// Opening the window is the only effect of evaluating; any exception from it is
				// discarded.
				Program.MainWindow.DisplayMCAdderssFastUI();
			}
			catch
			{
				//do nothing currently
			}

			return TGD.UndefinedValue;
		}

		public int SetValue(object value)
		{
			// Function calls are read-only; any assignment throws.
			throw new InvalidOperationException("Cannot set value on a function call expression");
		}

		public virtual int SessionID
		{
			get { return 1; }
		}

		protected virtual bool NeedUpdate
		{
			get
			{ return false; }
		}

		public Type ValueType
		{
			get { return typeof(object); }
		}

		public string Description
		{ 
			get 
			{ return "Function call: lcDisplayConnect()"; } 
		}

		/// <summary>
		/// Reported as a constant content kind. Together with the fixed SessionID and the empty
		/// EnumPollObjects, this gives nothing to poll.
		/// </summary>
		public virtual DataPointCode ContentCode
		{ 
			get{ return DataPointCode.Const; } 
		}
		#endregion // FuncDISPLAY_CONNECT overrides

		#region ITGDLinkSpyDataPoint Members
		public string SpyName
		{
			get
			{
				return Description;
			}
		}

		public string SpyValue
		{
			get
			{
				return string.Empty;
			}
		}
		#endregion

		#region ITGDResolvable Members
		/// <summary>
		/// The function needs no owner, so Resolve does nothing and IsResolved is always true.
		/// </summary>
		public virtual void Resolve(ITGDResolveContext context, ComponentMetadata owner)
		{}

		public virtual bool IsResolved
		{ 
			get{ return true; } 
		}
		#endregion // ITGDResolvable Members
	
		#region IEnumerable<Pollable> Members

		/// <summary>
		/// Has no pollable sources; the enumerator ends at once.
		/// </summary>
		public virtual System.Collections.Generic.IEnumerable<Pollable> EnumPollObjects()
		{
			yield break;
		}

		#endregion

		#region IDisposable Members
		public void Dispose()
		{

		}
		#endregion

	} // class FuncDISPLAY_CONNECT

	#endregion // class FuncDISPLAY_CONNECT

	#region class FuncDisplayOptions
    /// <summary>
    /// lcDisplayOptions function.
    /// </summary>
    internal class FuncDisplayOptions : FuncCall1
    {
        /// <summary>
        /// lcDisplayOptions([progName]): opens the options window on the main form for the given
        /// program name.
        /// </summary>
        public FuncDisplayOptions(IDataPoint param1Expr) : base(param1Expr)
        {}

        protected override object Calculate()
        {
            UpdateParam1Value();
            string progName = null;
            // A missing or invalid argument passes null to ShowOptions instead of a name. Every
            // call returns true, boxed as a plain bool rather than through BoxedBool.
            if(ExprParser.IsValidOperand(_lastParam1Value))
                progName = _lastParam1Value.ToString();

            Program.MainWindow.ShowOptions(progName);
            return true;
        }

        public override Type ValueType
		{ 
			get { return typeof(bool); } 
		}

		public override string Description
		{
			get
			{
				// With no argument expression, the description shows empty parentheses.
				if(Param1Expr != null)
				{
					return string.Format("Function call: lcDisplayOptions({0})", 
										Param1Expr.Description);
				}
				return "Function call: lcDisplayOptions()";
			}
		}
    }
	#endregion // class FuncDisplayOptions

	#region class FuncHijack
    /// <summary>
    /// lcHijack function.
    /// </summary>
    internal class FuncHijack : FuncCall2
    {
        /// <summary>
        /// lcHijack(control[, newParent]): moves a control under a new parent control and returns
        /// whether ChangeParent succeeded. It needs Resolve first, because the owner component is
        /// used for path lookups and as the default parent.
        /// </summary>
        public FuncHijack(IDataPoint param1Expr, IDataPoint param2Expr) : base(param1Expr, param2Expr)
        { }

        #region ITGDResolvable overrides
        /// <summary>
        /// A null owner throws, and _owner stays null, so IsResolved stays false.
        /// </summary>
        public override void Resolve(ITGDResolveContext context, ComponentMetadata owner)
        {
            // Store component owner of Hijack.
            _owner = owner;
			if(_owner == null)
				throw new TGDRuntimeException(null, "Unknown owner of lcHijack");
        }

        public override bool IsResolved
        {
            get{ return _owner != null; }
        }
        #endregion // ITGDResolvable overrides

        /// <param name="v">Param1 value. Can component name or actual object reference.</param>
		private static ControlMetadata ToControlMetadata(object v, ComponentMetadata owner)
        {
            // Accepts three forms of argument: a ControlMetadata as it is, a Control whose
            // metadata is fetched, or any other value whose text is treated as a path from the
            // owner. An invalid operand returns null, while a path that matches nothing throws
            // instead.
            if(!ExprParser.IsValidOperand(v))
                return null;

            ControlMetadata cmeta = v as ControlMetadata;
            if(cmeta == null)
            {
                Control ctrl = v as Control;
                if(ctrl != null)
                    cmeta = ControlMetadata.GetMetadata(ctrl);
                else
                {
                    string text = v.ToString();
                    // The whole text, from index 0 to its length, is the path. A match that is not
                    // a ControlMetadata counts as not found.
                    cmeta = owner.GetControlByPath(text, 0, text.Length) as ControlMetadata;
                    if(cmeta == null)
                        throw new TGDRuntimeException(null, string.Format("'{0}' not found", text));
                }
            }
            return cmeta;
        }

        protected override object Calculate()
        {
            UpdateParam1Value();

            // A null here means the first argument was missing or invalid; that is reported with
            // the raw value, or with an empty string when the value is null.
            ControlMetadata cmeta = ToControlMetadata(_lastParam1Value, _owner);
            if(cmeta == null)
                throw new TGDRuntimeException(null, string.Format("'{0}' not found", _lastParam1Value ?? string.Empty));

            // Pages are refused before the second argument is evaluated, so a page target never
            // triggers the lookup of the new parent.
            if(cmeta.Component is Page) //check before parent form for accessing original window
                throw new TGDRuntimeException(null, string.Format("lcHijack cannot hijack a page ({0})", cmeta.Control.Name));          
            
            UpdateParam2Value();

            // When hijacking self(think of User_Func_Event_Occurred),
            // we need to convert the owner to ControlMetadata.
            ControlMetadata newParent = ToControlMetadata(_lastParam2Value, _owner);
            // With no usable second argument, the owner itself becomes the new parent and must be
            // a ControlMetadata. If the owner is not one, a warning is logged and false is
            // returned. A valid operand that still gives no metadata also returns false.
            if(newParent == null)
            {
                if(ExprParser.IsValidOperand(_lastParam2Value))
                {
                    TelteRix.WriteLine(LogLevel.Warning, "Cannot find: {0}", _lastParam2Value.ToString());
                    return BoxedBool.False;
                }

                newParent = _owner as ControlMetadata;
                if(newParent == null)
                {
                    TelteRix.WriteLine(LogLevel.Warning, "Execute for: {0}", _owner.GetType().Name);
					return BoxedBool.False;
                }
            }
			
			// The result is whatever ChangeParent reports, boxed through BoxedBool.
			return BoxedBool.Box(cmeta.ChangeParent(newParent));
        }

        #region IDataPoint overrides
        /// <summary>
        /// Always one above the base session id; a base id of 5 is reported as 6.
        /// </summary>
        public override int SessionID
        {
            get
            {
                return base.SessionID + 1;
            }
        }

        public override Type ValueType
		{ 
			get { return typeof(bool); } 
		}

        public override string Description
        {
            get
            {
				if (Param2Expr != null)
				{
					return string.Format("lcHijack({0},{1})", Param1Expr.Description, Param2Expr.Description);
				}

				return string.Format("lcHijack({0})",
					Param1Expr.Description);
            }
        }
        #endregion // IDataPoint overrides

        #region Private data
        /// <summary>
        /// Set by Resolve and null until then; IsResolved tests only this field.
        /// </summary>
        ComponentMetadata       _owner;
        #endregion // Private data
    } // class FuncHijack
	#endregion // class FuncHijack


    #region class FuncStrPages
    /// <summary>
    /// lcPages(filter[, separator]): returns what the owner's page manager gives from GetPageNames
    /// for the filter and separator. It depends on Resolve having stored the owner.
    /// </summary>
    internal class FuncPages : FuncCall2
    {
        /// <summary>
        /// Newline is used until a call supplies its own separator.
        /// </summary>
        public const string DefaultSeparator = "\n";

        public FuncPages(IDataPoint param1Expr, IDataPoint param2Expr) : base(param1Expr, param2Expr)
        {
            _separator = DefaultSeparator;
        }

        #region ITGDResolvable overrides
        public override void Resolve(ITGDResolveContext context, ComponentMetadata owner)
        {
            // Store component owner.
            _owner = owner;
            if(_owner == null)
                throw new TGDRuntimeException(null, "Unknown owner of lcPages");
        }

        public override bool IsResolved
        {
            get{ return _owner != null; }
        }
        #endregion // ITGDResolvable overrides
     
        protected override object Calculate()
        {
            UpdateParam1Value();

            if(!ExprParser.IsValidOperand(_lastParam1Value))
                return TGD.UndefinedValue;

            string filter = _lastParam1Value.ToString();

            UpdateParam2Value();
            // A valid second argument replaces the stored separator, and the new one stays in
            // effect for later calls that leave it out. For example, after lcPages(f, ";") a later
            // lcPages(f) still uses ";".
            _separator = ExprParser.IsValidOperand(_lastParam2Value)? 
                _lastParam2Value.ToString() : this._separator;

			// _owner comes from Resolve; the page manager is reached through the owner's Page.
			return _owner.Page.Manager.GetPageNames(filter, _separator);
        }

        public override Type ValueType
        {
            get{ return typeof(bool); }
        }

        public override string Description
        {
            get
            {
				if (Param2Expr != null)
				{
					return string.Format("Function call: lcPages({0},{1})", Param1Expr.Description, Param2Expr.Description);
				}

				return string.Format("Function call: lcPages({0})", Param1Expr.Description);
            }
        }

        #region Private data
        /// <summary>
        /// Starts as DefaultSeparator and keeps the last separator that was supplied.
        /// </summary>
        private string          _separator;
        ComponentMetadata       _owner;
        #endregion // Private data
    }
	#endregion // class FuncPages

	#region class FuncStrElementCount
	/// <summary>
	/// Summary description for FuncStrElementCount.
	/// </summary>
	internal class FuncStrElementCount : FuncCall2
	{
		/// <summary>
		/// The default element separator, a newline; FuncStrElement uses it as well.
		/// </summary>
		public const string DefaultSeparator = "\n";

		public FuncStrElementCount(IDataPoint param1Expr, IDataPoint param2Expr) : base(param1Expr, param2Expr)
		{
			_separator = DefaultSeparator;
		}

		#region ITGDResolvable overrides
		/// <summary>
		/// The count needs no owner, so Resolve does nothing and IsResolved is always true.
		/// </summary>
		public override void Resolve(ITGDResolveContext context, ComponentMetadata owner)
		{
		}

		public override bool IsResolved
		{
			get{ return true; }
		}
		#endregion // ITGDResolvable overrides
     
		protected override object Calculate()
		{
			UpdateParam1Value();

			// An invalid content operand returns TGD.UndefinedValue before the separator argument
			// is evaluated.
			if(!ExprParser.IsValidOperand(_lastParam1Value))
				return TGD.UndefinedValue;

			string content = _lastParam1Value.ToString();

			UpdateParam2Value();
			// As in lcPages, a supplied separator is stored and reused by later calls that leave
			// it out.
			_separator = ExprParser.IsValidOperand(_lastParam2Value)? 
				_lastParam2Value.ToString() : this._separator;

			// The count is delegated to Utilities.GetElementCount with the content and the current
			// separator.
			return Utilities.GetElementCount(content, _separator);
		}

		public override Type ValueType
		{
			get{ return typeof(Int32); }
		}

		public override string Description
		{
			get
			{
				if (Param2Expr != null)
				{
					return string.Format("Function call: FuncStrElementCount({0},{1})", Param1Expr.Description, Param2Expr.Description);
				}

				return string.Format("Function call: FuncStrElementCount({0})", Param1Expr.Description);
			}
		}

		#region Private data
		private string          _separator;
		#endregion // Private data
	}
	#endregion // class FuncStrElementCount

	#region class FuncStrElement
	/// <summary>
	/// Summary description for FuncStrElement.
	/// </summary>
	internal class FuncStrElement : FuncCall3
	{
		/// <summary>
		/// Starts with the same newline separator as FuncStrElementCount.
		/// </summary>
		public FuncStrElement(IDataPoint param1Expr, IDataPoint param2Expr, IDataPoint param3sExpr) : base(param1Expr, param2Expr, param3sExpr)
		{
			_separator = FuncStrElementCount.DefaultSeparator;
		}

		#region ITGDResolvable overrides
		public override void Resolve(ITGDResolveContext context, ComponentMetadata owner)
		{
		}

		public override bool IsResolved
		{
			get{ return true; }
		}
		#endregion // ITGDResolvable overrides
     
		protected override object Calculate()
		{
			UpdateParam1Value();

			if(!ExprParser.IsValidOperand(_lastParam1Value))
				return TGD.UndefinedValue;

			string content = _lastParam1Value.ToString();

			UpdateParam2Value();

			// Element index: a missing or invalid operand, or text that does not parse as Int32,
			// yields TGD.UndefinedValue. In that case the separator argument is never evaluated.
			int element = -1;
			if(!ExprParser.IsValidOperand(_lastParam2Value) || 
				!Serializers.TryParseInt32(_lastParam2Value.ToString(), 0, -1, out element))
					return TGD.UndefinedValue;

			UpdateParam3Value();
			// A supplied separator is stored and reused by later calls, as in FuncStrElementCount.
			_separator = ExprParser.IsValidOperand(_lastParam3Value)? 
				_lastParam3Value.ToString() : this._separator;

			string stree = Utilities.GetElement(content, _separator, element);
			// A null from GetElement becomes an empty string, so this function yields undefined
			// only for invalid content or an invalid index.
			return stree == null? string.Empty : stree;
		}

		public override Type ValueType
		{
			get{ return typeof(string); }
		}

		public override string Description
		{
			get
			{
				if (Param2Expr != null)
				{
					return string.Format("Function call: FuncStrElement({0},{1})", Param1Expr.Description, Param2Expr.Description);
				}

				return string.Format("Function call: FuncStrElement({0})", Param1Expr.Description);
			}
		}

		#region Private data
		private string          _separator;
		#endregion // Private data
	}
	#endregion // class FuncStrElement

	#region class FuncParamExists

	//
	// Introspect type for existence of a public exported property.
	// CAUTION!!! Introspecting types is heavy
	// and should not be used more often than necessary
	//
	internal class FuncHasProperty : FuncCall2
	{
		/// <summary>
		/// lcHasProperty(name[, typeName]): reports whether the named property exists and is marked
		/// as exported.
		/// </summary>
		public FuncHasProperty(IDataPoint param1Expr, IDataPoint param2Expr) 
			: base(param1Expr, param2Expr)
		{}

		protected override object Calculate()
		{
			UpdateParam1Value();

			if(ExprParser.IsValidOperand(_lastParam1Value))
			{
				// A missing, invalid or empty property name gives false without evaluating the
				// second argument.
				string memberName = _lastParam1Value.ToString();
				if(!string.IsNullOrEmpty(memberName))
				{
					UpdateParam2Value();
					string typeName = ExprParser.IsValidOperand(_lastParam2Value)? 
						_lastParam2Value.ToString() : string.Empty;

					// Only JalvadorEngineForm is searched, and only when no type name is given;
					// with a type name the result is always false.
					if(string.IsNullOrEmpty(typeName))
					{
						System.Reflection.PropertyInfo[] properties = typeof(JalvadorEngineForm).GetProperties();
						foreach(System.Reflection.PropertyInfo prop in properties)
						{
							// Names match without regard to case, but a property counts only when
							// TGTExportedAttribute is defined on it, looked up with inherit set to
							// false.
							if(string.Equals(memberName, prop.Name, StringComparison.OrdinalIgnoreCase))
							{
								if(prop.IsDefined(typeof(TGTExportedAttribute), false))
									return true;
							}
						}
					}
				}
			}

			return false;
		}

		public override Type ValueType
		{
			get{ return typeof(bool); }
		}

		public override string Description
		{
			get
			{
				if (Param2Expr != null)
				{
					return string.Format("Function call: lcHasProperty({0},{1})", Param1Expr.Description, Param2Expr.Description);
				}

				return string.Format("Function call: lcHasProperty({0})", Param1Expr.Description);
			}
		}
	}

	/// <summary>
	/// lcHasFunction(name): reports whether the name is a local function that the expression parser
	/// recognises.
	/// </summary>
	internal class FuncHasFunction : FuncCall1
	{
		public FuncHasFunction(IDataPoint param1Expr) 
			: base(param1Expr)
		{}

		protected override object Calculate()
		{
			UpdateParam1Value();

			if(ExprParser.IsValidOperand(_lastParam1Value))
			{
				// The whole argument text is passed to DetectLocalFunc as the name span, and its
				// two out values are not used. For example, any name that DetectLocalFunc maps to
				// LocalFunc.Unknown gives false.
				string functionName = _lastParam1Value.ToString();
				if(!string.IsNullOrEmpty(functionName))
				{
					int i, nameLen;
					LocalFunc found = ExprParser.DetectLocalFunc(functionName, 0, functionName.Length, out i, out nameLen);
					return found != LocalFunc.Unknown;
				}
			}

			return false;
		}

		public override Type ValueType
		{
			get{ return typeof(bool); }
		}

		public override string Description
		{
			get
			{
				return string.Format("Function call: lcHasFunction({0})", Param1Expr.Description);
			}
		}
	}

	internal class FuncHasType : FuncCall1
	{
		public FuncHasType(IDataPoint param1Expr) 
			: base(param1Expr)
		{}

		protected override object Calculate()
		{
			UpdateParam1Value();

			return false;
		}

		public override Type ValueType
		{
			get{ return typeof(bool); }
		}

		public override string Description
		{
			get
			{
				return string.Format("Function call: lcHasType({0})", Param1Expr.Description);
			}
		}
	}
	#endregion // class FuncParamExists
	#region class FuncDateTime
	/// <summary>
	/// Summary description for FuncDate.
	/// </summary>
	internal class FuncDate : FuncCall3
	{
		/// <summary>
		/// lcDate: with no valid second argument, returns the current local date formatted by the
		/// first argument. With year, month and day, it sets the system date and returns the result
		/// of SetSystemTime.
		/// </summary>
		public FuncDate(IDataPoint param1Expr, IDataPoint param2Expr, IDataPoint param3Expr) : base(param1Expr, param2Expr, param3Expr)
		{}

		protected override object Calculate()
		{
			UpdateParam1Value();
			UpdateParam2Value();
			UpdateParam3Value();

			// A valid second argument switches from reading to setting. For example,
			// lcDate("yyyy") formats the current year, while lcDate(y, m, d) tries to set the
			// date.
			if(!ExprParser.IsValidOperand(_lastParam2Value))
			{
				string dateFormat = null;
				if(ExprParser.IsValidOperand(_lastParam1Value))
					dateFormat = _lastParam1Value.ToString();

				// A missing, invalid or empty format falls back to "dd:MM:yyyy".
				if(string.IsNullOrEmpty(dateFormat))
					dateFormat = "dd:MM:yyyy";

				return DateTime.Now.ToString(dateFormat);
			}

			// Each bad part throws TGDRuntimeException, checked in order: year, month, day. Year 0
			// is refused here. Other years outside 1..9999 reach the DateTime constructor, and its
			// ArgumentOutOfRangeException below turns them into false.
			int year = 1, month = 1, day = 1;
			if(!ExprParser.IsValidOperand(_lastParam1Value) || 
				!Serializers.TryParseInt32(_lastParam1Value.ToString(), 0, -1, out year))
					throw new TGDRuntimeException(null, "lcDate set date expects valid year as 1st parameter");
			if(year == 0)
				throw new TGDRuntimeException(null, "lcDate set expects non zero year");

			// The month operand is not checked for validity again, because the branch above
			// already returned when the second operand was invalid.
			if(!Serializers.TryParseInt32(_lastParam2Value.ToString(), 0, -1, out month))
					throw new TGDRuntimeException(null, "lcDate set date expects valid month as 2nd parameter");
			if(month < 1 || month > 12)
				throw new TGDRuntimeException(null, "lcDate set date expects month in range [1..12]");

			if(!ExprParser.IsValidOperand(_lastParam3Value) || 
				!Serializers.TryParseInt32(_lastParam3Value.ToString(), 0, -1, out day))
					throw new TGDRuntimeException(null, "lcDate set date expects valid day as 3rd parameter");
			// The day is checked only against 1 to 31, not against the length of the month, so an
			// impossible date such as 31 February is refused below with a false result.
			if(day < 1 || day > 31)
				throw new TGDRuntimeException(null, "lcDate date time expects day of month in range [1..31]");

			// The requested local date is combined with the current local time of day and
			// converted to UTC, so only the local date changes and the time of day is kept.
			DateTime now = DateTime.Now;
			DateTime utc;
			try
			{
				// A negative year, or a day past the end of the month, ends in this catch. The
				// result is false and the clock is left unchanged.
				utc = new DateTime(year, month, day, now.Hour, now.Minute, now.Second, DateTimeKind.Local).ToUniversalTime();
			}
			catch(ArgumentOutOfRangeException)
			{
				return false;
			}
			// SYSTEMTIME is built from the UTC value because the Win32 SetSystemTime call takes
			// UTC.
			Win32.SYSTEMTIME systime = new Win32.SYSTEMTIME(utc);

			return Win32.SetSystemTime(ref systime);
		}

		/// <summary>
		/// A fixed session id of 0, with NeedUpdate false; the same values are used by lcTime.
		/// </summary>
		public override int SessionID
		{
			get { return 0; }
		}

		protected override bool NeedUpdate
		{
			get { return false; }
		}

		public override Type ValueType
		{
			get { return typeof(string); }
		}

		public override string Description
		{
			get
			{
				if(Param1Expr != null)
				{
					if(Param2Expr != null)
					{
						if(Param3Expr != null)
							return string.Format("Function call: lcDate({0}, {1}, {2})", 
								Param1Expr.Description, Param2Expr.Description, Param3Expr.Description);

						return string.Format("Function call: lcDate({0}, {1})", 
							Param1Expr.Description, Param2Expr.Description);
					}

					return string.Format("Function call: lcDate({0})", Param1Expr.Description);
				}
				return "Function call: lcDate()";
			}
		}
	}

	/// <summary>
	/// Summary description for FuncTime.
	/// </summary>
	internal class FuncTime : FuncCall3
	{
		/// <summary>
		/// lcTime: with no valid second argument, returns the current local time formatted by the
		/// first argument, "HH:mm:ss" by default. With hour, minute and an optional second, it sets
		/// the system time.
		/// </summary>
		public FuncTime(IDataPoint param1Expr, IDataPoint param2Expr, IDataPoint param3Expr) : base(param1Expr, param2Expr, param3Expr)
		{}

		protected override object Calculate()
		{
			UpdateParam1Value();
			UpdateParam2Value();
			UpdateParam3Value();

			if(!ExprParser.IsValidOperand(_lastParam2Value))
			{
				string timeFormat = null;
				if(ExprParser.IsValidOperand(_lastParam1Value))
					timeFormat = _lastParam1Value.ToString();

				if(string.IsNullOrEmpty(timeFormat))
					timeFormat = "HH:mm:ss";

				return DateTime.Now.ToString(timeFormat);
			}

			// Hour and minute are required and range-checked, and each failure throws. The second
			// defaults to 0. For example, lcTime(7, 30) sets hour 7, minute 30, second 0 in local
			// time.
			int hour = 0, minute = 0, second = 0;
			if(!ExprParser.IsValidOperand(_lastParam1Value) || 
				!Serializers.TryParseInt32(_lastParam1Value.ToString(), 0, -1, out hour))
					throw new TGDRuntimeException(null, "lcTime set time expects valid hour as 1st parameter");
			if(hour < 0 || hour > 23)
				throw new TGDRuntimeException(null, "lcTime set time expects hour in range [0..23]");

			if(!Serializers.TryParseInt32(_lastParam2Value.ToString(), 0, -1, out minute))
				throw new TGDRuntimeException(null, "lcTime set time expects valid minute as 2nd parameter");
			if(minute < 0 || minute > 59)
				throw new TGDRuntimeException(null, "lcTime set time expects minute in range [0..59]");

			// An invalid third operand is treated as absent, not as an error; only valid text that
			// fails to parse or falls out of range throws.
			if(ExprParser.IsValidOperand(_lastParam3Value))
			{
				if(!Serializers.TryParseInt32(_lastParam3Value.ToString(), 0, -1, out second))
					throw new TGDRuntimeException(null, "lcTime set time expects optional valid second as 3rd parameter");
				if(second < 0 || second > 59)
					throw new TGDRuntimeException(null, "lcTime set time expects second in range [0..59]");
			}

			// The given local time on the current local date is converted to UTC, so the date is
			// kept and the given hour is taken as local time.
			DateTime now = DateTime.Now;
			Win32.SYSTEMTIME systime = new Win32.SYSTEMTIME(new DateTime(now.Year, now.Month, now.Day, hour, minute, second, DateTimeKind.Local).ToUniversalTime());

			// Returns the Win32 result of setting the clock, after the local time has been
			// converted to UTC.
			return Win32.SetSystemTime(ref systime);
		}

		public override int SessionID
		{
			get { return 0; }
		}

		protected override bool NeedUpdate
		{
			get { return false; }
		}

		public override Type ValueType
		{
			get { return typeof(string); }
		}

		public override string Description
		{
			get
			{
				if(Param1Expr != null)
				{
					if(Param2Expr != null)
					{
						if(Param3Expr != null)
							return string.Format("Function call: lcTime({0}, {1}, {2})", 
								Param1Expr.Description, Param2Expr.Description, Param3Expr.Description);

						return string.Format("Function call: lcTime({0}, {1})", 
							Param1Expr.Description, Param2Expr.Description);
					}

					return string.Format("Function call: lcTime({0})", Param1Expr.Description);
				}
				return "Function call: lcTime()";
			}
		}
	}
	#endregion // class FuncDateTime
		
	/// <summary>
	/// A typed custom variable that belongs to a component. SetValue converts incoming values to
	/// the declared type and stores them only when they differ. Each real change raises the session
	/// id, fires ValueChanged and runs the variable's change actions.
	/// </summary>
	internal class LocalVariable : IDataPoint, IDisposable
    {
		public LocalVariable(string name, Type type, EventData valueChangedActions, ComponentMetadata owner)
		{
			// A null or empty name is refused before any field is set.
			if(string.IsNullOrEmpty(name))
				throw new ArgumentException("Empty or null custom property name");

			Name = name;
			m_ValueChangedActions = valueChangedActions;
			m_Type = type;
			// Session ids start at 1 and grow by one with each real change of value.
			m_DataSessionID = 1;
			m_ContentCode = DataPointCode.Environment;
            m_Owner = owner;
        }

		public int SetValue(object val)
        {
			object newVal;
			// Null and TGD.UndefinedValue reset the variable to its type's default. A string
			// variable resets to string.Empty, not null. Other values are converted to m_Type with
			// the shared culture.
			if(val == null || val == TGD.UndefinedValue)
			{
				// Instance not set. Get the type's default value
				// Recall that for empty strings, string.Empty is used instead of nulls.
				newVal = (m_Type == typeof(string))? string.Empty : ObjectFactory.GetDefaultValue(m_Type);
			}
			else
				newVal = ObjectFactory.ChangeType(val, this.m_Type, SharedEnvironment.Instance.Culture, false);

			if(newVal == null || newVal == TGD.UndefinedValue)
			{
				// It is possible specific type never has undefined state by
				// design as opposed to ObjectFactory type defaults e.g. string has default string.Empty,
				// int - 0, etc.
				// The alternative is, for variable types that they never become undefined once assigned,
				// to constantly re-set them to its ObjectFactory reported default. The issue is who can
				// guarantee the accuracy of ObjectFactory defaults and guarantee there are no oversights
				// for a long chain of m_Type type joins.
				//
				newVal = (m_Type == typeof(string))? string.Empty : ObjectFactory.GetDefaultValue(m_Type);
			}

			// Equal values leave the session id unchanged and notify no one. For example, setting
			// 5 on an int that already holds 5 returns the same id as before.
			if(!object.Equals(newVal, m_Value))
			{
				m_Value = newVal;
				OnValueChanged();
			}

			// The id returned is the one after any increase, so a caller can compare it with an
			// earlier id to see whether its write changed the value.
			return m_DataSessionID;
		}

		public virtual object GetValue(out int sessionID)
        {
            sessionID = m_DataSessionID;

			// Prevent setting only existing instances
			// in boxed array rather than new ones
			if(m_Type == typeof(bool))
				return BoxedBool.BoxForBasic((bool)m_Value);
			else
				return m_Value;
        }

		public Type ValueType 
		{ 
			get{ return m_Type; } 
		}

        public int SessionID
        {
            get{ return m_DataSessionID; }
        }
        
        public virtual DataPointCode ContentCode
        {
            get{ return m_ContentCode; }    
        }

        /// <summary>
        /// The change actions are taken out of the field before they are disposed, so an
        /// OnValueChanged running later finds null and runs no actions.
        /// </summary>
        public void Dispose()
        {
			m_Type = null;
			m_Value = null;
			EventData	oldChangedActions = m_ValueChangedActions;
			m_ValueChangedActions = null;
			if(oldChangedActions != null)
			{
				oldChangedActions.Dispose();
				oldChangedActions = null;
			}
        }

		public string Description
		{
			get
			{
				return string.Format("Custom property, Name={0}, Type={1}", 
									this.Name, this.m_Type);
			}
		}

		#region ITGDLinkSpyDataPoint Members
		public string SpyName
		{
			get
			{
				return this.Name;
			}
		}

		public string SpyValueType
		{ 
			get{ return this.m_Type.Name; } 
		}

		public string SpyValue
		{
			get
			{
				if(this.m_Value == null)
					return string.Empty;

				return m_Value.ToString();
			}
		}

		/// <summary>
		/// Text built from the change actions, one per line, with each action's prefix removed. It
		/// is built on first request and cached in _spyActions, so later reads return the same
		/// text.
		/// </summary>
		public string SpyOnValueChanged
		{
			get
			{
				if(this.m_ValueChangedActions == null || 
					this.m_ValueChangedActions.Actions == null ||
					this.m_ValueChangedActions.Actions.Count == 0)
					return string.Empty;

				if(this._spyActions == null)
				{
					StringBuilder sb = new StringBuilder(128);
					foreach(string action in this.m_ValueChangedActions.Actions)
					{
						sb.AppendLine(Jalvador.HMIClient.Inspector.InspectorForm.RemoveActionPrefix(action));
					}
					// Drops the trailing line break added by the last AppendLine; on Windows,
					// Environment.NewLine is two characters.
					if(sb.Length > 0)
						sb.Length -= 2;

					this._spyActions = sb.ToString();
				}
				return this._spyActions;
			}
		}
		#endregion

		#region Private data members
		/// <summary>
		/// The owning component, set once in the constructor.
		/// </summary>
		public readonly ComponentMetadata m_Owner;
		public string Name;// Local variable name
		public Type m_Type; // Variable type
		public object m_Value; // Current instance value
		/// <summary>
		/// Actions run after each real change of value, but only while they are resolved; Dispose
		/// disposes them.
		/// </summary>
		public EventData m_ValueChangedActions;

		/// <summary>
		/// Raised only in OnValueChanged, and read through SessionID and GetValue.
		/// </summary>
		protected int m_DataSessionID;
		private DataPointCode m_ContentCode;

		private string _spyActions;
        #endregion // Private data members

        #region OnValueChanged implementation
        private event EventHandler mValueChanged;
        /// <summary>
        /// Adding and removing handlers is synchronised on the instance through
        /// MethodImplOptions.Synchronized.
        /// </summary>
        public event EventHandler ValueChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add	{ mValueChanged += value;}
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { mValueChanged -= value; }
        }

        /// <summary>
        /// Re-entry guard. If a ValueChanged handler or action sets the variable again, the new
        /// value is stored, but the session id is not raised and no further notification is sent.
        /// </summary>
        private volatile bool m_InValueChanged = false;
        private void OnValueChanged()
        {
            if(!m_InValueChanged)
            {
                try
                {
                    m_InValueChanged = true;
					// Raised before any notification, so handlers that read SessionID already see
					// the new id.
					m_DataSessionID++;

                    if(mValueChanged != null)
                        mValueChanged(this, EventArgs.Empty);

                    // The field is copied to a local so that the null check and the call use the
                    // same object, even if Dispose clears the field in between.
                    EventData changedActions = m_ValueChangedActions;
                    if(changedActions != null && changedActions.IsResolved)
                        changedActions.ExecActions(this, EventArgs.Empty);
                }
                finally
                {
                    m_InValueChanged = false;
                }
            }
        }
        #endregion // OnValueChanged implementation

		#region Shared fast set property value delegate implementation
		private delegate void SetPropertyValueDelegate(PropertyDescriptor propDescriptor, object target, 
			object value);

		private static SetPropertyValueDelegate s_SetPropertyValueDelegate = 
			(pd, t, v)=> pd.SetValue(t, v);
		#endregion // Shared fast set property value delegate implementation
    } // class LocalVariable

}
