/*
 * A placeholder robot definition with no robot type and a table address of -1. It always fails
 * validation with a not-defined message, owns no axes, and clones to a new placeholder with the
 * same index and context.
 */
using System;
using System.Linq;
using Jalvador.BaseLib;
using RD = Jalvador.PlugIns.RoboTool.RoboData.RobotDef;
using AD = Jalvador.PlugIns.RoboTool.RoboData.RobotDef.AxisBase;
using C = Jalvador.CommunicationsLibrary.robo_data;
using Jalvador.PlugIns.RoboTool.Properties;

namespace Jalvador.PlugIns.RoboTool
{
	public class DummyRobot : RD
	{
		public override bool CheckValidity()
		{
			this.Error = Localizable.StrNotDefined;
			return false;
		}
		public DummyRobot(int index, RoboData context)
			: base(index, context)
		{
			this.RobotType = C.RobotType.None;
			base.TableAddr = -1;
		}
		public override RD.AxisBase GetOrAddRobotAxis(int mcAxis)
		{
			// Returning null means callers get no axis for any controller axis number.
			return null;
		}

		public override RD Clone()
		{
			return new DummyRobot(this.Index, this.Context);
		}
		public object StoreUIMemo()
		{
			return null;
		}

		public void RestoreUIMemo(object memo)
		{
		}
	}
}
