/*
 * Reads parameter values from a controller through its parameter-block handler, in batches no
 * larger than the handler's MaxParams, and returns them as doubles. Axis parameters are read block
 * by block and axis by axis into a jagged array indexed [axis][parameter]. VR and TABLE reads
 * flatten a list of index ranges into one array, in range order. Each batch opens its own
 * ParamBlockHelper, refreshes it with UpdateValues and then fetches each item with GetValue; any
 * non-scalar or unparsable value becomes NaN.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
	internal class ParamBlockReader
	{
		private IController _controller;
		private IParamBlockHandler _handler;

		public ParamBlockReader(IController c)
		{
			_controller = c;
			_handler = c.ParamBlockHandler;
		}
		public void ReadAxesParameters(int[] axes, string[] parameters, out double[][] values, ICommunicationsContext context)
		{
			values = new double[axes.Length][];
			for (int j = 0; j < values.Length; j++)
			{
				values[j] = new double[parameters.Length];
			}
			// Empty input still yields correctly sized arrays, filled with zeros rather than NaN.
			if(axes.Length == 0 || parameters.Length == 0)
			{
				return;
			}
			try
			{
				string[] names = null;
				// Ceiling division: 25 parameters with MaxParams 10 gives (24+10)/10 = 3 blocks of
				// 10, 10 and 5.
				int blockCount = (parameters.Length - 1 + _handler.MaxParams) / _handler.MaxParams;
				for (int i = 0; i < blockCount; i++)
				{
					int offset = i * _handler.MaxParams;
					int count = parameters.Length - offset;
					if (count > _handler.MaxParams)
					{
						count = _handler.MaxParams;
					}
					if (names == null)
					{
						names = parameters;
					}
					// When all parameters fit one block, the caller's array is used as is;
					// otherwise a buffer of the block size is allocated or reused and the slice is
					// copied in.
					if (names.Length != count)
					{
						names = new string[count];
					}
					if (names != parameters)
					{
						Array.Copy(parameters, offset, names, 0, count);
					}
					PRMBLK.ItemsList_t itemsToRead = new PRMBLK.ItemsList_t(PRMBLK.BlockType_t.Axis, names);
					using (ParamBlockHelper paramBlockHelper = new ParamBlockHelper(context, _handler, itemsToRead, null, null))
					{
						for (int j = 0; j < axes.Length; j++)
						{
							int axis = axes[j];
							// The block is refreshed for this axis before its values are read, and
							// each result goes to offset + k, the parameter's position in the full
							// list.
							paramBlockHelper.UpdateValues(true, axis);
							for (int k = 0; k < count; k++)
							{
								ParamInfo info = paramBlockHelper.GetValue(names[k], axis);
								double number;
								if (info.ValueType != LOOKUP.SymbolType_t.SCALAR || !double.TryParse(info.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
								{
									number = double.NaN;
								}
								values[j][offset + k] = number;
							}
						}
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
		}
		internal void ReadVR(List<IntRange> list, out double[] values, ICommunicationsContext context)
		{
			ReadValues(list, PRMBLK.BlockType_t.VR, out values, context);
		}
		internal void ReadTable(List<IntRange> list, out double[] values, ICommunicationsContext context)
		{
			ReadValues(list, PRMBLK.BlockType_t.TABLE, out values, context);
		}

		private void ReadValues(List<IntRange> list, PRMBLK.BlockType_t  oftype, out double[] values, ICommunicationsContext context)
		{
			int total = 0;
			foreach(IntRange range in list)
			{
				total += range.Count;
			}
			values = new double[total];
			if(total == 0)
			{
				return;
			}
			try
			{
				string[] itemsList = null;
				int done = 0;
				int index = 0;
				foreach (IntRange range in list)
				{
					for (int j = 0; j < range.Count; j++)
					{
						// A new batch begins with the remaining count capped at MaxParams; 13
						// items with MaxParams 10 are read as 10, then 3.
						if (index == 0)
						{
							int count = total - done;
							if (count > _handler.MaxParams)
							{
								count = _handler.MaxParams;
							}
							if (itemsList == null)
							{
								itemsList = new string[count];
							}
							if (itemsList.Length != count)
							{
								itemsList = new string[count];
							}
						}
					
						// Item names are the decimal indices, and a batch is read as soon as the
						// buffer fills, so one batch can span range boundaries.
						itemsList[index++] = (range.Start + j).ToString();
						if (index == itemsList.Length)
						{
							PRMBLK.ItemsList_t itemsToRead = new PRMBLK.ItemsList_t(oftype, itemsList);
							using (ParamBlockHelper paramBlockHelper = new ParamBlockHelper(context, _handler, itemsToRead, null, null))
							{
								paramBlockHelper.UpdateValues(true);
								for (int k = 0; k < itemsList.Length; k++)
								{
									ParamInfo info = paramBlockHelper.GetValue(itemsList[k], -1);
									if (info.ValueType != LOOKUP.SymbolType_t.SCALAR || !double.TryParse(info.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out values[done + k]))
									{
										values[done + k] = double.NaN;
									}
								}
								done += itemsList.Length;
								index = 0;
							}
						}
					}
				}
			}
			catch (Exception)
			{
				throw;
			}

		}
	}
}
