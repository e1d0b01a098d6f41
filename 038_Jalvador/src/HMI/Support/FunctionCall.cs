/*
 * Provides cached base classes for expression nodes that compute a value from one, two or three
 * parameter expressions. A derived class implements Calculate and can refresh its copies of the
 * argument values through the UpdateParam helpers. GetValue calls Calculate only when the node's
 * SessionID differs from the one stored with the cached result. SessionID compares each
 * parameter's current session with the one recorded at its last read, so a parameter change is
 * reported as the cached id plus one before anything is recomputed. Each level chains to its base
 * for disposal, resolving, content codes and poll enumeration, then adds its own parameter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using System.Windows.Forms;
using Jalvador.HMI.Controls;
using Jalvador.HMIClient;

namespace Jalvador.HMI.Support
{
    /// <summary>
    /// Expression node with one parameter; it owns Param1Expr and disposes and resolves it together
    /// with itself.
    /// </summary>
    internal abstract class FuncCall1 : IDataPoint, ITGDResolvable
    {
        protected readonly IDataPoint Param1Expr;
        /// <summary>
        /// Copy of the parameter's value as of _lastParam1SessionId; it holds TGD.UndefinedValue
        /// until the first read.
        /// </summary>
        protected object _lastParam1Value = TGD.UndefinedValue;

        public FuncCall1(IDataPoint param1Expr)
        {
            this.Param1Expr = param1Expr;
        }

        /// <summary>
        /// Re-reads paramExpr only when its session differs from the recorded one or either side is
        /// 0, so a 0 forces a read on every call. The recorded session comes from GetValue's out
        /// value, not from the SessionID read before it. Example: recorded 3, parameter reports 4,
        /// so the value is read, the recorded session becomes what GetValue returns, and the result
        /// is true. Recorded 4 and reports 4 gives false and leaves paramValue untouched. A null
        /// paramExpr always gives false.
        /// </summary>
        protected static bool UpdateParamValue(IDataPoint paramExpr, ref int sessionId, ref object paramValue)
        {
            if (paramExpr != null)
            {
                int paramSessionId = paramExpr.SessionID;

                if (sessionId == 0 || paramSessionId == 0 || sessionId != paramSessionId)
                {
                    // read the new value
                    paramValue = paramExpr.GetValue(out sessionId);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Session of Param1Expr at its last read; it stays 0 until the first read, which keeps
        /// NeedUpdate true.
        /// </summary>
        private int _lastParam1SessionId;
        protected bool UpdateParam1Value()
        {
            return UpdateParamValue(Param1Expr, ref _lastParam1SessionId, ref _lastParam1Value);
        }

        /// <summary>
        /// Cached result of Calculate and the SessionID it was computed for; 0 means nothing is
        /// cached yet.
        /// </summary>
        protected object _lastValue = TGD.UndefinedValue;
        private int _lastValueSessionId;
        /// <summary>
        /// Recomputes on a session mismatch or when either id is 0. Example: the result is cached
        /// under 5 and a parameter changed, so SessionID reports 6; Calculate runs and 6 is stored.
        /// With a null Param1Expr, NeedUpdate is false and SessionID stays 0, so such a node
        /// recalculates on every call.
        /// </summary>
        public object GetValue(out int sessionID)
        {
            int sessionId = this.SessionID;

            if (_lastValueSessionId == 0 || sessionId == 0 || _lastValueSessionId != sessionId)
            {
                _lastValue = Calculate();
                _lastValueSessionId = sessionId;
            }
            sessionID = _lastValueSessionId;
            return _lastValue;
        }

        protected abstract object Calculate();

        /// <summary>
        /// Function results are read-only; any write throws InvalidOperationException.
        /// </summary>
        public int SetValue(object value)
        {
            throw new InvalidOperationException("Cannot set value on a function call expression");
        }

        /// <summary>
        /// Reports the cached id plus one while any parameter has moved on, so callers comparing
        /// ids see the change before GetValue runs; that +1 is the id the next GetValue stores.
        /// </summary>
        public virtual int SessionID
        {
            get
            {
                return this.NeedUpdate ? (_lastValueSessionId + 1) : _lastValueSessionId;
            }
        }

        protected virtual bool NeedUpdate
        {
            get
            {
                return Param1Expr != null && (_lastParam1SessionId == 0 || Param1Expr.SessionID == 0 || Param1Expr.SessionID != _lastParam1SessionId);
            }
        }

        public abstract Type ValueType { get; }
        public abstract string Description { get; }

        public virtual DataPointCode ContentCode
        {
            get { return DataPointCode.Expression | (this.Param1Expr == null ? 0 : this.Param1Expr.ContentCode); }
        }

        public string SpyName
        {
            get { return this.Description; }
        }

        /// <summary>
        /// Shows the cached result without recalculating; a null result shows as an empty string.
        /// </summary>
        public string SpyValue
        {
            get { return this._lastValue == null ? string.Empty : this._lastValue.ToString(); }
        }

        public virtual void Dispose()
        {
            IDisposable param1 = this.Param1Expr;
            if (param1 != null)
            {
                param1.Dispose();
            }
        }

        /// <summary>
        /// Resolves the parameter only if it is resolvable and not yet resolved; IsResolved treats
        /// a non-resolvable parameter as resolved.
        /// </summary>
        public virtual void Resolve(ITGDResolveContext context, ComponentMetadata owner)
        {
            ITGDResolvable tgdResolvable = this.Param1Expr as ITGDResolvable;
            if (tgdResolvable != null && !tgdResolvable.IsResolved)
            {
                tgdResolvable.Resolve(context, owner);
            }
        }

        public virtual bool IsResolved
        {
            get
            {
                ITGDResolvable tgdResolvable = this.Param1Expr as ITGDResolvable;
                return tgdResolvable == null || tgdResolvable.IsResolved;
            }
        }

        public virtual IEnumerable<Pollable> EnumPollObjects()
        {
            return Pollable.EnumPollObjects(this.Param1Expr);
        }
    }

    /// <summary>
    /// Adds a second parameter; each override calls the base first, so parameter 1 is handled
    /// before parameter 2.
    /// </summary>
    internal abstract class FuncCall2 : FuncCall1
    {
        protected readonly IDataPoint Param2Expr;
        protected object _lastParam2Value = TGD.UndefinedValue;

        public FuncCall2(IDataPoint param1Expr, IDataPoint param2Expr)
            : base(param1Expr)
        {
            this.Param2Expr = param2Expr;
        }

        private int _lastParam2SessionId;
        protected bool UpdateParam2Value()
        {
            return UpdateParamValue(Param2Expr, ref _lastParam2SessionId, ref _lastParam2Value);
        }

        /// <summary>
        /// A change in either parameter makes the node stale.
        /// </summary>
        protected override bool NeedUpdate
        {
            get
            {
                return base.NeedUpdate ||
                    (Param2Expr != null && (_lastParam2SessionId == 0 || Param2Expr.SessionID == 0 || Param2Expr.SessionID != _lastParam2SessionId));
            }
        }

        public override DataPointCode ContentCode
        {
            get { return base.ContentCode | (this.Param2Expr == null ? 0 : this.Param2Expr.ContentCode); }
        }

        public override void Dispose()
        {
            base.Dispose();
            IDisposable param2 = this.Param2Expr;
            if (param2 != null)
            {
                param2.Dispose();
            }
        }

        public override void Resolve(ITGDResolveContext context, ComponentMetadata owner)
        {
            base.Resolve(context, owner);
            ITGDResolvable tgdResolvable = this.Param2Expr as ITGDResolvable;
            if (tgdResolvable != null && !tgdResolvable.IsResolved)
            {
                tgdResolvable.Resolve(context, owner);
            }
        }

        public override bool IsResolved
        {
            get
            {
                ITGDResolvable tgdResolvable = this.Param2Expr as ITGDResolvable;
                return base.IsResolved && (tgdResolvable == null || tgdResolvable.IsResolved);
            }
        }

        /// <summary>
        /// Lazily yields the poll objects of parameter 1, then those of parameter 2.
        /// </summary>
        private IEnumerable<Pollable> YieldEnumParam1Param2()
        {
            foreach (Pollable p1 in Pollable.EnumPollObjects(Param1Expr))
            {
                yield return p1;
            }
            foreach (Pollable p2 in Pollable.EnumPollObjects(Param2Expr))
            {
                yield return p2;
            }
        }

        public override IEnumerable<Pollable> EnumPollObjects()
        {
            return this.Param2Expr == null ? base.EnumPollObjects() : YieldEnumParam1Param2();
        }
    }

    /// <summary>
    /// Adds a third parameter with the same pattern, chaining every member to FuncCall2.
    /// </summary>
    internal abstract class FuncCall3 : FuncCall2
    {
        protected readonly IDataPoint Param3Expr;
        protected object _lastParam3Value = TGD.UndefinedValue;

        public FuncCall3(IDataPoint param1Expr, IDataPoint param2Expr, IDataPoint param3Expr)
            : base(param1Expr, param2Expr)
        {
            this.Param3Expr = param3Expr;
        }

        private int _lastParam3SessionId;
        protected bool UpdateParam3Value()
        {
            return UpdateParamValue(Param3Expr, ref _lastParam3SessionId, ref _lastParam3Value);
        }

        protected override bool NeedUpdate
        {
            get
            {
                return base.NeedUpdate ||
                    (Param3Expr != null && (_lastParam3SessionId == 0 || Param3Expr.SessionID == 0 || Param3Expr.SessionID != _lastParam3SessionId));
            }
        }

        public override DataPointCode ContentCode
        {
            get { return base.ContentCode | (this.Param3Expr == null ? 0 : this.Param3Expr.ContentCode); }
        }

        public override void Dispose()
        {
            base.Dispose();
            IDisposable param3 = this.Param3Expr;
            if (param3 != null)
            {
                param3.Dispose();
            }
        }

        public override void Resolve(ITGDResolveContext context, ComponentMetadata owner)
        {
            base.Resolve(context, owner);
            ITGDResolvable tgdResolvable = this.Param3Expr as ITGDResolvable;
            if (tgdResolvable != null && !tgdResolvable.IsResolved)
            {
                tgdResolvable.Resolve(context, owner);
            }
        }

        public override bool IsResolved
        {
            get
            {
                ITGDResolvable tgdResolvable = this.Param3Expr as ITGDResolvable;
                return base.IsResolved && (tgdResolvable == null || tgdResolvable.IsResolved);
            }
        }

        private IEnumerable<Pollable> YieldEnumParam1Param2Param3()
        {
            foreach (Pollable p in Pollable.EnumPollObjects(Param1Expr)) yield return p;
            foreach (Pollable p in Pollable.EnumPollObjects(Param2Expr)) yield return p;
            foreach (Pollable p in Pollable.EnumPollObjects(Param3Expr)) yield return p;
        }

        /// <summary>
        /// Without a third parameter, FuncCall2's enumeration is used, and that drops to
        /// FuncCall1's when the second parameter is also null.
        /// </summary>
        public override IEnumerable<Pollable> EnumPollObjects()
        {
            return this.Param3Expr == null ? base.EnumPollObjects() : YieldEnumParam1Param2Param3();
        }
    }
}
