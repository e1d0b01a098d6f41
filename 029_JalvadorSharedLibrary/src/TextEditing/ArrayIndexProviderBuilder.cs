namespace Jalvador.SharedLibrary.TextEditing
{
  using System;
    using System.Collections.Generic;
  using System.Linq;

  using Jalvador.BaseLib;
  using Jalvador.CommunicationsLibrary;
  using Jalvador.SharedLibrary.Properties;
  using Jalvador.MathLib.Expressions;

  using SymbolType_t = Jalvador.CommunicationsLibrary.LOOKUP.SymbolType_t;

  /// <summary>
  /// Builds array index provider instances for the program editor object-information features.
  /// </summary>
  public class ArrayIndexProviderBuilder : IExternalValueProvider
  {
    /// <summary>
    /// One frame per expression being built. It collects every process variable created while that
    /// expression is parsed.
    /// </summary>
    private class ParameterInfo
    {
      public int lineIndex;
      public List<IProcessVariable> requestedVariables;

      public ParameterInfo(int lineIndex)
      {
        this.lineIndex = lineIndex;
        this.requestedVariables = new List<IProcessVariable>();
      }
    }

    /// <summary>
    /// Adapts a process variable to the expression evaluator. The value kind is taken from the
    /// variable's type: BOOL, numeric, or otherwise literal text.
    /// </summary>
    private class ProcessVariableValueProvider : IValueProvider, IUpdatableRuntimeValue
    {
      private IProcessVariable _variable;
      private IValue _value;
      private IValueParser _valueParser;

      private bool IsNumericType(string type)
      {
        return string.Compare(type, SymbolType_t.Numeric.ToString(), true) == 0;
      }

      private string _lastVariableType = string.Empty;

      public ProcessVariableValueProvider(IProcessVariable variable)
      {
        _variable = variable;
      }
      private void DetectVariableType()
      {
        // The parser is chosen again whenever the variable reports a type different from the one
        // last seen, because the type can change once a value has been read.
        if (_value == null || _lastVariableType != _variable.VariableType)
        {
          if (_variable != null)
          {
            if (string.Equals(_variable.VariableType, "BOOL", StringComparison.OrdinalIgnoreCase))
            {
              _valueParser = new BoolValue();
              _value = _valueParser as IValue;
            }
            else if (IsNumericType(_variable.VariableType))
            {
              _valueParser = new NumberValue();
              _value = _valueParser as IValue;
            }
            else
            {
              _valueParser = new LiteralValue();
              _value = _valueParser as IValue;
            }
            _lastVariableType = _variable.VariableType;
          }
        }
      }

      public string Type
      {
        get { return _value.Type; }
      }

      public IValue ProvideValue()
      {
        // if the runtime value is not valid yet,
        // try to fetch it from the controller.

        if (_variable.IsRuntimeValueValid == false)
        {
          // just ignore the result of the update operation.
          ((IUpdatableRuntimeValue)_variable).UpdateRuntimeValue(null, true, null);
        }

        IValue value = null;

        // we can do further with a valid value only
        if (_variable.IsRuntimeValueValid)
        {
          // The type is detected only after a valid runtime value exists, because a variable can
          // report its real type only once it has been read.
          DetectVariableType();

          // convert as needed.
          if (_valueParser.TryParse(_variable.RuntimeValue, out value))
          {
            // return it.
            return value;
          }
        }

        // If there is no valid value, or it cannot be parsed, NoValue is returned instead of
        // throwing, so evaluation carries on.
        return NoValue.Instance;
      }

      public bool UpdateRuntimeValue(ICommunicationsContext context, bool force, string variableInstanceName)
      {
        // The instance name is dropped and null is passed in its place.
        return ((IUpdatableRuntimeValue)_variable)?.UpdateRuntimeValue(context, force, null) ?? false;
      }
    }

    /// <summary>
    /// Combined list of variables requested by different provider for a given call to CreateArrayIndexProviders.
    /// </summary>
    /// <remarks>
    /// We save them and return them when a call is made to RequestVariable (by IExternalValueProvider implementors).
    /// </remarks>
    private Stack<ParameterInfo> _requestedVariables = new Stack<ParameterInfo>();

    /// <summary>
    /// Holds the factory used to create process variables.
    /// </summary>
    private IProcessVariableFactory _variableFactory;

    /// <summary>
    /// Holds the running process.
    /// </summary>
    private IRunningProcess _process;

    /// <summary>
    /// Holds the project the variables are associated with.
    /// </summary>
    private IProject _project;

    /// <summary>
    /// Initializes a new ArrayIndexProviderBuilder object.
    /// </summary>
    /// <param name="variableFactory">The default factory object to use to create variables.</param>
    /// <param name="process">The process the variables are associated with.</param>
    /// <param name="project">The project the variables are associated with.</param>
    public ArrayIndexProviderBuilder(IProcessVariableFactory variableFactory, IRunningProcess process, IProject project)
    {
      _variableFactory = variableFactory;
      _process = process;
      _project = project;
    }

    /// <summary>
    /// Tokenizes all subscript related expression into seperate tokens.
    /// </summary>
    /// <param name="expression">The expression.</param>
    /// <returns>The array of tokens; if any.</returns>
    public static string[] Tokenize(string expression)
    {
      List<string> tokens = new List<string>();

      int pos = 0;

      while (pos < expression.Length)
      {
        int start = pos;

        string token = Parser_BAS.EatToken(expression, ref pos, ref start);

        if (string.IsNullOrWhiteSpace(token))
        {
          break;
        }

        // Word tokens other than the MOD operator may be array accesses. If a bracket follows, the
        // whole name-plus-subscript text, for example "VR(3)", becomes a single token.
        if (Parser_BAS.IsWordChar(token[0]) && string.Compare(token, "MOD", ignoreCase: true) != 0)
        {
          // make sure brackets are handled properly as well
          if (start > 0 && start < expression.Length && expression[start] == '(')
          {
            int closingPos = Parser_BAS.MatchOpeningBracket(expression, start, expression.Length - 1);

            if (closingPos > 0)
            {
              tokens.Add(expression.Substring(pos, closingPos - pos + 1));
            }

            // When there is no matching bracket, the rest of the expression is skipped and nothing
            // is added for that name.
            pos = closingPos > 0 ? closingPos + 1 : expression.Length;
            continue;
          }
          else
          {
            tokens.Add(token);

            pos += token.Length;
          }
        }
        else
        {
          tokens.Add(token);

          pos += token.Length;
        }
      }

      // Merge symbols as needed.
      List<string> tokens2 = new List<string>();

      while (tokens.Any())
      {
        string token = tokens[0];

        if (token != "<" && token != ">")
        {
          tokens2.Add(token);
          tokens.RemoveAt(0);
        }
        else
        {
          // compare to next token if present, looking for
          // a symbol that should be merged with the current.
          string nextToken = tokens.Count > 1 ? tokens[1] : string.Empty;

             // Joins split comparison operators: "<" with ">" gives "<>", and "<" with "=" gives
             // "<=". A pair like "><" is also merged as it stands.
             if (nextToken == "<" || nextToken == ">" || nextToken == "=")
          {
            tokens2.Add(token + nextToken);
            tokens.RemoveAt(0);
            tokens.RemoveAt(0);
          }
          else
          {
            tokens2.Add(token);
            tokens.RemoveAt(0);
          }
        }
      }

      return tokens2.ToArray();
    }

    /// <summary>
    /// Requests a list of variables to subscribe for an index provider.
    /// </summary>
    /// <param name="lineIndex">The parameter on which RequestVariable was called.</param>
    /// <returns>The list of process variables for the parameter.</returns>
    public IEnumerable<IProcessVariable> RequestVariables(int lineIndex)
    {
      // Frames are pushed and popped so nested subscripts inside a parameter collect their own
      // variables. Every RequestVariables call must be matched by one ReleaseVariables call.
      _requestedVariables.Push(new ParameterInfo(lineIndex));

      return _requestedVariables.Peek().requestedVariables;
    }

    /// <summary>
    /// Releases a list of variables after an index provider has been created for a parameter.
    /// </summary>
    public void ReleaseVariables()
    {
      _requestedVariables.Pop();
    }

    /// <summary>
    /// Creates the array index providers for the parameters of a function.
    /// </summary>
    /// <param name="parameters">The list of string parameters of the function.</param>
    /// <param name="line">The string containing the parameters.</param>
    /// <returns>The array index providers created for the parameters.</returns>
    public IEnumerable<ArrayIndexProvider> CreateArrayIndexProviders(IEnumerable<Span> parameters, string line, int lineIndex)
    {
      List<ArrayIndexProvider> arrayIndexProviders = new List<ArrayIndexProvider>();

      foreach (Span parameter in parameters)
      {
        // A new frame is opened for each parameter, so each ArrayIndexProvider holds only the
        // variables its own expression requested.
        IEnumerable<IProcessVariable> requestedVariables = RequestVariables(lineIndex);
        string[] tokens = Tokenize(line.Substring(parameter._pos, parameter._length));

        // An empty parameter produces no provider, so the result can have fewer entries than there
        // are parameters.
        if (tokens.Length > 0)
        {
          IValueProvider provider = ArithmeticExpressionBuilder.BuildExpression(tokens, 0, tokens.Length - 1, this, Singleton<MinoLinLiteralParser>.Instance);

          arrayIndexProviders.Add(new ArrayIndexProvider(requestedVariables, provider));
        }

        // If BuildExpression throws, ReleaseVariables is never reached and the frame stays on the
        // stack. CreateProvider turns that exception into an ArgumentException.
        ReleaseVariables();
      }

      return arrayIndexProviders;
    }

    /// <summary>
    /// Names in lower case or with non-ASCII letters are treated as local variables. VR and IN are
    /// the two arrays that are read live.
    /// </summary>
    private bool IsLocalVRorIN(string name)
    {
      return TextParser.ContainsLowerCase(name) ||
             TextParser.ContainsUnicodeLetterOutsideAscii(name) ||
             // do not localize, it is a system keyword.
             name == "VR" ||
             // do not localize, it is a system keyword.
             name == "IN";
    }

    private bool IsSystemNonArray(string name)
    {
      TOKENTABLE.TokenSystemVariable_t systemVariable = _project.Controller.TokenTable.FindToken<TOKENTABLE.TokenSystemVariable_t>
      (
        (TOKENTABLE.TokenSystemVariable_t t) => { return string.Compare(t._name, name, ignoreCase: true) == 0; }
      );

      // A system variable counts here only if it has neither array dimensions nor modifiers, so it
      // can be read as one plain value.
      return systemVariable != null && systemVariable._arrayDimensions == null && systemVariable._modifierSet == 0;
    }

    public IValueProvider CreateProvider(string token)
    {
      if (string.IsNullOrWhiteSpace(token))
      {
        return null;
      }

      if (token == "_")
      {
        return null;
      }

      // Reads the frame opened by the current RequestVariables call. Calling this with no frame on
      // the stack throws.
      ParameterInfo pinfo = _requestedVariables.Peek();
      IEnumerable<ArrayIndexProvider> arrayIndexProviders = null;

      int pos = token.IndexOf('(');

      if (pos > 0)
      {
        // process subscript information (if any)
        int closingBracketPos = token.LastIndexOf(')');

        // this would be a scripting error (missing closing bracket).
        if (closingBracketPos < 0)
        {
          throw new ArgumentException(string.Format(Localizable.StrUnrecognizedToken_0_, token));
        }

        string name = token.Substring(0, pos);

        bool variableOfInterest = IsLocalVRorIN(name);

        if (!variableOfInterest)
        {
          // Try to parse a literal value.
          IValue result = null;

          // A name with brackets that is not a variable can only be a literal, such as a complex
          // number; otherwise it cannot be evaluated.
          if (Singleton<MinoLinLiteralParser>.Instance.TryParse(token, out result))
          {
            return new LiteralValueProvider(result);
          }
          else
          {
            throw new ArgumentException(string.Format(Localizable.StrCanNotEvaluate_0_InExpressions, name));
          }
        }
        else
        {
          // Brackets after a library function name mean a call, which expressions do not support.
          CodeLabel labelInfo = LibraryManager.GetItems(_project).FirstOrDefault(f => string.Compare(f.Name, name, ignoreCase: true) == 0);
          if (labelInfo != null)
          {
            // scripting error: local/public function name does not support parameters.
            throw new ArgumentException(string.Format(Localizable.StrCanNotEvaluateFunction_0_InExpressions, name));
          }
        }

        List<Span> parameters = new List<Span>();

        Parser_BAS.ExtractParameters(token, ',', pos + 1, closingBracketPos - 1, parameters);

        if (parameters.Any())
        {
          try
          {
            arrayIndexProviders = CreateArrayIndexProviders(parameters, token, pinfo.lineIndex);
          }
          catch (Exception)
          {
            throw new ArgumentException(string.Format(Localizable.StrUnrecognizedToken_0_, token));
          }

          // After the subscripts are split off, the variable is looked up by its bare name
          // together with its index providers.
          token = name;
        }
      }
      else
      {
        if (!IsLocalVRorIN(token) && !IsSystemNonArray(token))
        {
          // Try to parse a literal value.
          IValue result = null;

          if (Singleton<MinoLinLiteralParser>.Instance.TryParse(token, out result))
          {
            return new LiteralValueProvider(result);
          }
          else
          {
            throw new ArgumentException(string.Format(Localizable.StrCanNotEvaluate_0_InExpressions, token));
          }
        }
      }

      // Get global shared process variable for the token.
      IProcessVariable variable = _variableFactory.CreateVariableFor(pinfo.lineIndex, token, arrayIndexProviders, _process);

      if (variable != null)
      {
        pinfo.requestedVariables.Add(variable);

        return new ProcessVariableValueProvider(variable);
      }

      throw new ArgumentException(string.Format(Localizable.StrUnrecognizedToken_0_, token));
    }

  }
}
