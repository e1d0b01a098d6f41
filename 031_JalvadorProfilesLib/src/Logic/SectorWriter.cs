/*
 * Turns a profile sector into controller code text by first describing it as XML and then running
 * a caller-supplied IXmlTransform over it. WriteSector builds a "code" root element carrying start
 * and stop marker text and hands a private curve visitor to the sector. That visitor appends the
 * sector's settings as "property" elements, followed by a move header, the generated output code
 * and the move command, in that order. The public static helpers append "property", "set",
 * "comment" and "table"/"entry" elements to whatever XElement they are given, with numbers
 * formatted by Command.ToStringForController. WriteElement then renders any element to an ASCII
 * string.
 */
using System;
using System.Linq;

using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Linq;


using System.Collections.Generic;

using Jalvador.SharedLibrary;
using Jalvador.ProfilesLib.Models;
using Jalvador.ProfilesLib.Factories;

using Jalvador.CommunicationsLibrary;



namespace Jalvador.ProfilesLib.Logic
{
  public static class SectorWriter
  {
    

    /// <summary>
    /// Formats a double through Command.ToStringForController; the double overloads of
    /// WriteProperty and WriteVariable, FormatFormulae and the table writers all use this or the
    /// format overload below.
    /// </summary>
    public static string DoubleToString(double value)
    {
      if (value != 0.0 && Math.Abs(value) < double.Epsilon)
      {
        value = 0.0;
      }
      return Command.ToStringForController(value);
    }

    /// <summary>
    /// Same as above, with a format string handed on to Command.ToStringForController; the table
    /// writers pass "F4" or "F20".
    /// </summary>
    public static string DoubleToString(double value, string format)
    {
      if (value != 0.0 && Math.Abs(value) < double.Epsilon)
      {
        value = 0.0;
      }
      return Command.ToStringForController(value,format);
    }

    /// <summary>
    /// Builds one XML element from a composite format string whose placeholders are filled from
    /// arguments in order; literal braces in the XML text must be doubled as {{ and }}, because
    /// string.Format reads single braces as placeholders.
    /// </summary>
    public static XElement FormatFormulae(string format,params object[] arguments)
    {
      string[] stringArguments = new string[arguments.Length];
      int index;


      // Boxed doubles get the controller formatting, while every other argument uses its own
      // ToString, so an int 3 becomes "3".
      for(index = 0; index < arguments.Length; index++)
      {
        if (arguments[index] is double)
        {
          
          stringArguments[index] = DoubleToString((double)arguments[index]);
        }
        else
        {
          stringArguments[index] = arguments[index].ToString();
        }
      }
      string result = string.Format(format, stringArguments);
      // Text that is not well-formed XML does not throw to the caller: the parser's message is
      // returned in an "error" element with a "message" attribute instead. A malformed format
      // string still throws from string.Format above.
      try
      {
        return XElement.Parse(result);
      }
      catch (Exception ex)
      {
        return new XElement("error", new XAttribute("message", ex.Message));
      }
      
    }

    /// <summary>
    /// Appends a "property" element with name, value and level attributes. A null value, or one
    /// whose ToString is empty, adds nothing. Numeric arguments such as int or uint bind to the
    /// double overload below, because double converts implicitly to object and is therefore the
    /// better match.
    /// </summary>
    public static void WriteProperty(string tag, object value, XElement writer, int level=1)
    {
      string valueString = value != null ? value.ToString() : string.Empty;
      
      if (!string.IsNullOrEmpty(valueString))
      {
        
        writer.Add(new XElement("property", new XAttribute("name", tag), new XAttribute("value", valueString), new XAttribute("level", level)));
      }
    }

    /// <summary>
    /// Unlike the object overload, this always adds the element, so a value of 0 is still written.
    /// </summary>
    public static void WriteProperty(string tag, double value, XElement writer,int level = 1)
    {
      writer.Add(new XElement("property", new XAttribute("name", tag), new XAttribute("value", DoubleToString(value)), new XAttribute("level", level)));
    }

    // begin sector with a named comment

    public static XElement BeginSector(string sectionStart, string sectionStop)
    {
      // The start and stop strings become attributes of the root element beneath which the
      // sector's properties and code are later added.
      return new XElement("code", new XAttribute("start", sectionStart), new XAttribute("stop", sectionStop));
    }

    /// <summary>
    /// Breaks a comment into several "comment" elements so that no single element's text reaches
    /// maxCharsPerLine characters.
    /// </summary>
    public static void WriteComment(string comment, uint maxCharsPerLine, XElement writer)
    {
      string workingComment = comment;

      // Each pass cuts a chunk of maxCharsPerLine - 1 characters, and the remainder is written
      // last; with maxCharsPerLine 10, a 25-character comment yields chunks of 9, 9 and 7. A
      // comment that already fits, including an empty one, produces one element.
      while (workingComment.Length + 1 > maxCharsPerLine)
      {
        // create our substring
        string line = workingComment.Substring(0, Math.Min((int)maxCharsPerLine - 1, workingComment.Length));

        writer.Add(new XElement("comment",new XAttribute("text", line)));
        
        // and chop off the start of our remaining comment string
        workingComment = workingComment.Substring(line.Length);
      }
      writer.Add(new XElement("comment", new XAttribute("text", workingComment)));
     
    }

    /// <summary>
    /// Appends a "set" element; null is written as an empty value, while doubles and other numeric
    /// arguments take the double overload and its controller formatting.
    /// </summary>
    public static void WriteVariable(string variable, object value, XElement writer)
    {
      writer.Add(new XElement("set", new XAttribute("variable", variable), new XAttribute("value", value != null ? value.ToString() : string.Empty)));
    }

    public static void WriteVariable(string variable, double value, XElement writer)
    {
      writer.Add(new XElement("set", new XAttribute("variable", variable), new XAttribute("value", DoubleToString(value))));
    }

    /// <summary>
    /// The type attribute names the controller data type; the table writers pass "DINT" for their
    /// counters.
    /// </summary>
    public static void WriteVariable(string variable, object value, string type, XElement writer)
    {
      writer.Add(new XElement("set", new XAttribute("variable", variable), new XAttribute("type", type), new XAttribute("value", value != null? value.ToString() : string.Empty)));
    }

    public static void WriteVariable(string variable, double value, string type, XElement writer)
    {
      writer.Add(new XElement("set", new XAttribute("variable", variable), new XAttribute("type", type), new XAttribute("value", DoubleToString(value))));
    }

    /// <summary>
    /// Writes the table variables and then one "table" element indexed by the name tablestart, with
    /// one "entry" per profile point that holds only its position; the time value is transformed
    /// alongside but not written.
    /// </summary>
    public static void WriteTableValues(System.Collections.Generic.IEnumerable<ProfilePoint> positions, ICoordTransform posTransform, uint tableStart, uint tableLength, uint maxCharsPerLine, XElement writer)
    {

      WriteComment("set the variables", maxCharsPerLine, writer);
      // A tableStart of uint.MaxValue leaves out the tablestart and points variables. Both values
      // are uint, so they go through the double overload and DoubleToString.
      if (tableStart >= 0 && tableStart != uint.MaxValue)
      {
        WriteVariable("tablestart", tableStart, "DINT", writer);
        WriteVariable("points", tableLength, "DINT", writer);
      }

      WriteComment("store the table points", maxCharsPerLine, writer);
      using (System.Collections.Generic.IEnumerator<ProfilePoint> iter = positions.GetEnumerator())
      {
        StringBuilder line = new StringBuilder();
        string transformedPosition;

        // The table element is added even when positions is empty, which gives an empty table.
        bool hasNext = iter.MoveNext();
        XElement code = new XElement("table", new XAttribute("index", "tablestart"));
        writer.Add(code);

        while (hasNext)
        {
          ProfilePoint value = iter.Current;
          double t = value.T;
          double position = value.Position;

          // t and position are local copies, so the transform changes only what is written here
          // and leaves the ProfilePoint unaltered; with no transform, the raw position is written.
          if (posTransform != null)
          {
            posTransform.Convert(ref t, ref position);
          }
          
          // Positions with magnitude up to 1 are written with 20 decimals and larger ones with 4;
          // for example, 0.5 uses "F20" and 12.3 uses "F4".
          transformedPosition = string.Format("{0}", DoubleToString(position, Math.Abs(position) <= 1.0 ? "F20" : "F4"));
          code.Add(new XElement("entry", new XAttribute("value", transformedPosition)));
          

          hasNext = iter.MoveNext();

        }
        
      }

    }


    /// <summary>
    /// Writes an acceleration-over-time table as delta/acceleration pairs. positions is enumerated
    /// twice, once by Count and once for the entries, so it must yield the same points both times.
    /// </summary>
    public static void WriteTableValuesAccTime(IEnumerable<ProfilePoint> positions, uint tableStart, uint maxCharsPerLine, XElement writer)
    {

      WriteComment("set the variables", maxCharsPerLine, writer);
      
      WriteVariable("tablestart", tableStart, "DINT",writer);
      // The first point is dropped below, so pairs is one less than the point count: 5 points give
      // 4. An empty sequence gives -1 here and no table element at all.
      WriteVariable("pairs", positions.Count() - 1 , "DINT", writer);


      WriteComment("store the table points", maxCharsPerLine, writer);
      using (System.Collections.Generic.IEnumerator<ProfilePoint> iter = positions.GetEnumerator())
      {
        StringBuilder line = new StringBuilder();
        string transformedAcc;
        string transformedDelta;
        AccelerationControlPoint accControl;
        double lastDelta = 0.0;

        bool hasNext = iter.MoveNext();
        if (hasNext)
        {
          // discard first point - the point is to be set before run
          hasNext = iter.MoveNext();

          XElement code = new XElement("table", new XAttribute("index", "tablestart"));
          writer.Add(code);

          while (hasNext)
          {
            // Each point after the first must be an AccelerationControlPoint; for any other type
            // the as-cast yields null, and reading Delta then throws.
            accControl =  iter.Current as AccelerationControlPoint;
            lastDelta = accControl.Delta;
            transformedAcc = string.Format("{0}", DoubleToString(accControl.Acceleration, "F4"));
            transformedDelta = string.Format("{0}", DoubleToString(lastDelta, "F4"));

            // Delta comes first and acceleration second, so the table alternates delta,
            // acceleration, delta, acceleration, each with four decimals.
            code.Add(new XElement("entry", new XAttribute("value", transformedDelta)));
            code.Add(new XElement("entry", new XAttribute("value", transformedAcc)));
            

            hasNext = iter.MoveNext();

          }
        }
      }


    }

    
    /// <summary>
    /// Same layout as WriteTableValuesAccTime, with SpeedControlPoint speeds in place of
    /// accelerations; every point after the first must be a SpeedControlPoint.
    /// </summary>
    public static void WriteTableValuesSpdTime(IEnumerable<ProfilePoint> positions, uint tableStart, uint maxCharsPerLine, XElement writer)
    {

      WriteComment("set the variables", maxCharsPerLine, writer);

      WriteVariable("tablestart", tableStart,"DINT", writer);
      WriteVariable("pairs", positions.Count() - 1, "DINT", writer);

      WriteComment("store the table points", maxCharsPerLine, writer);
      using (System.Collections.Generic.IEnumerator<ProfilePoint> iter = positions.GetEnumerator())
      {
        StringBuilder line = new StringBuilder();
        string transformedSpd;
        string transformedDelta;
        SpeedControlPoint spdControl;
        double lastDelta = 0.0;

        bool hasNext = iter.MoveNext();
        if (hasNext)
        {
          // discard first point - the point is to be set before run
          hasNext = iter.MoveNext();

          XElement code = new XElement("table", new XAttribute("index", "tablestart"));
          writer.Add(code);

          while (hasNext)
          {
            spdControl = iter.Current as SpeedControlPoint;
            
            lastDelta = spdControl.Delta;
            transformedSpd = string.Format("{0}", DoubleToString(spdControl.Speed, "F4"));
            transformedDelta = string.Format("{0}", DoubleToString(lastDelta, "F4"));

            code.Add(new XElement("entry", new XAttribute("value", transformedDelta)));
            code.Add(new XElement("entry", new XAttribute("value", transformedSpd)));

            hasNext = iter.MoveNext();

          }
        }

      }

    }





    /// <summary>
    /// Same layout again, with PositionControlPoint positions as the second value of each pair;
    /// every point after the first must be a PositionControlPoint.
    /// </summary>
    public static void WriteTableValuesPosTime(IEnumerable<ProfilePoint> positions, uint tableStart, uint maxCharsPerLine, XElement writer)
    {

      WriteComment("set the variables", maxCharsPerLine, writer);

      WriteVariable("tablestart", tableStart,"DINT", writer);
      WriteVariable("pairs", positions.Count() - 1,"DINT", writer);

      WriteComment("store the table points", maxCharsPerLine, writer);
      using (System.Collections.Generic.IEnumerator<ProfilePoint> iter = positions.GetEnumerator())
      {
        StringBuilder line = new StringBuilder();
        string transformedPos;
        string transformedDelta;
        PositionControlPoint posControl;
        double lastDelta = 0.0;

        bool hasNext = iter.MoveNext();
        if (hasNext)
        {
          // discard first point - the point is to be set before run
          hasNext = iter.MoveNext();

          XElement code = new XElement("table", new XAttribute("index", "tablestart"));
          writer.Add(code);

          while (hasNext)
          {
            posControl = iter.Current as PositionControlPoint;
            
            lastDelta = posControl.Delta;
            transformedPos = string.Format("{0}", DoubleToString(posControl.Position, "F4"));
            transformedDelta = string.Format("{0}", DoubleToString(lastDelta, "F4"));

            code.Add(new XElement("entry", new XAttribute("value", transformedDelta)));
            code.Add(new XElement("entry", new XAttribute("value", transformedPos)));

            hasNext = iter.MoveNext();

          }
        }

      }

    }




    /// <summary>
    /// Builds the complete XML description of one sector; the marker text comes from sector.Index,
    /// so an Index of 3 gives "Start CamGen Sector3" and "Stop CamGen Sector3".
    /// </summary>
    public static XElement WriteSectorElement(Curve sector, bool fullSource, ICoordTransform posTransform)
    {

      String sectionStart = String.Format("Start CamGen Sector{0}", sector.Index);
      String sectionStop = String.Format("Stop CamGen Sector{0}", sector.Index);


      XElement root = SectorWriter.BeginSector(sectionStart, sectionStop);

      SectorWriterImpl writerHat = new SectorWriterImpl(root, fullSource, posTransform);

      // The curve is handed the visitor through ApplyOperator so that the type-specific ApplyOn
      // writes into root; the returned bool is ignored.
      sector.ApplyOperator<bool>(writerHat);

      return root;

      

    }

    /// <summary>
    /// Combines WriteSectorElement and WriteElement; fullSource decides whether the generated
    /// output code is included beyond its header.
    /// </summary>
    public static string WriteSector(Curve sector, bool fullSource, ICoordTransform posTransform, IXmlTransform codeGenerator)
    {
      
      return WriteElement(WriteSectorElement(sector, fullSource, posTransform), codeGenerator);
        

    }

    /// <summary>
    /// Runs the transform into an in-memory stream and reads the whole stream back as a string; a
    /// null codeGenerator is rejected before any stream is created.
    /// </summary>
    public static string WriteElement(XElement element, IXmlTransform codeGenerator)
    {
      if (codeGenerator == null)
      {
        throw new ArgumentNullException("codeGenerator");
      }

      // Encoding.ASCII replaces every character outside ASCII with a question mark, so only plain
      // ASCII output survives unchanged.
      using (Stream s = new MemoryStream())
        using (StreamWriter writer = new StreamWriter(s, Encoding.ASCII))
        {


          codeGenerator.Transform(element, writer);
          
          

          // Flush moves the writer's buffered text into the stream, and the seek rewinds it;
          // without both steps the reader would see missing text or none.
          writer.Flush();
          writer.BaseStream.Seek(0, SeekOrigin.Begin);
          using (StreamReader reader = new StreamReader(writer.BaseStream))
          {
            return reader.ReadToEnd();
          }

        }
      

    }


    /// <summary>
    /// Curve visitor that writes one sector. Every overload writes properties first, then the move
    /// header, the output code and finally the move command. This order matters because WriteOutput
    /// may move _current into a nested element, so the move command lands inside that element while
    /// the header stays at the outer level.
    /// </summary>
    private class SectorWriterImpl : ICurveOperator<bool>
    {
      System.Xml.Linq.XElement _root;
      /// <summary>
      /// _current is where elements are added; it starts as the root, changes only in WriteOutput
      /// and never returns to the root, so reusing an instance would keep writing into the nested
      /// element.
      /// </summary>
      System.Xml.Linq.XElement _current;

      ICoordTransform _posTransform;
      bool _fullSource;


      public SectorWriterImpl(XElement root, bool fullSource, ICoordTransform posTransform)
      {
        _fullSource = fullSource;

        _root = _current = root;
        _posTransform = posTransform;


      }

      /// <summary>
      /// Writes the identification properties shared by the sine sector types; TableStart and
      /// TableLength are added only when TableStart is not uint.MaxValue.
      /// </summary>
      private void WriteCommonProperties(Curve sector)
      {
        // write all properties to the output
        SectorWriter.WriteProperty("ProfileClass", sector.ProfileClass, _current, 1);
        SectorWriter.WriteProperty("ProgrammingLanguage", sector.ProgrammingLanguage, _current, 1);
        SectorWriter.WriteProperty("ProfileName", sector.Name, _current, 1);
        SectorWriter.WriteProperty("ID", sector.ID, _current, 1);

        SectorWriter.WriteProperty("OutputType", sector.OutputType, _current, 1);
        if (sector.TableStart >= 0 && sector.TableStart != UInt32.MaxValue)
        {
                SectorWriter.WriteProperty("TableStart", sector.TableStart, _current, 1);
                SectorWriter.WriteProperty("TableLength", sector.TableLength, _current, 1);
        }

      }

      /// <summary>
      /// If the factory returns null, this step adds nothing at all.
      /// </summary>
      private void WriteOutput(Curve sector)
      {
          
        ICodeWriter writer = CurveOutputWriterFactory.CreateCodeWriter(sector, _posTransform);

        if (writer != null)
        {
          writer.WriteHeaderTo(_current);
          // The header was written at the current level; with fullSource, the body goes into a new
          // nested "code" element, which then stays the current element for the later WriteMove.
          if (_fullSource)
          {
            // create a new XElement to isolate the variable declarations from the rest of the code
            System.Xml.Linq.XElement outputMethod = new System.Xml.Linq.XElement("code");
            _current.Add(outputMethod);
            _current = outputMethod;
            writer.WriteTo(_current);
          }
        }
      }

      /// <summary>
      /// Shared writer for the acceleration, speed and position curves. Each control point is cast
      /// to TPoint, so a point of another type throws InvalidCastException.
      /// </summary>
      private void WriteTimeLockedIntervalCurve<TCurve, TPoint>(TCurve sector)
        where TCurve : TimeLockedIntervalPiecewiseCurve
        where TPoint : IntervalControlPoint
      {

        // write all properties to the output
        SectorWriter.WriteProperty("ProfileClass", sector.ProfileClass, _current, 1);
        SectorWriter.WriteProperty("ProgrammingLanguage", sector.ProgrammingLanguage, _current, 1);
        SectorWriter.WriteProperty("ProfileName", sector.Name, _current, 1);
        SectorWriter.WriteProperty("ID", sector.ID, _current, 1);


        SectorWriter.WriteProperty("OutputType", sector.OutputType, _current, 1);

        SectorWriter.WriteProperty("StartInfo", sector.StartAt, _current, 1);
        // Any StartAt value other than Previous, including unlisted ones, falls into the Fixed
        // branch and writes FixedStart.
        switch (sector.StartAt)
        {
          case TimeLockedIntervalPiecewiseCurve.StartInfo.Fixed:
          default:
            SectorWriter.WriteProperty("FixedStart", sector.FixedStart, _current, 1);
            break;
          case TimeLockedIntervalPiecewiseCurve.StartInfo.Previous:
            SectorWriter.WriteProperty("PreviousID", sector.PreviousProfileID, _current, 1);
            break;
        }
        
        
        uint currentIndex = 0;
        foreach (BasePiecewiseProfileControlPoint cp in sector.ControlPoints)
        {
          TPoint interval = (TPoint)cp;
          // The first control point is not written, matching the table writers that drop the first
          // point; segments are numbered from 1, so three points produce segments with indexes 1
          // and 2.
          if (currentIndex != 0)
          {
            SectorWriter.WriteProperty("Segment", interval.ToString(currentIndex), _current, 1);
          }
          currentIndex++;
        }


        // For these curves TableStart is written without the uint.MaxValue check used elsewhere,
        // and TableLength is not written.
        SectorWriter.WriteProperty("TableStart", sector.TableStart, _current, 1);

        WriteMoveHeader(sector);

        WriteOutput(sector);

        WriteMove(sector);

      }

      /// <summary>
      /// Both move methods create a fresh writer from MoveCommandWriterFactory for the same sector;
      /// the header call runs before WriteOutput and the body call after it.
      /// </summary>
      private void WriteMove(Curve sector)
      {
        ICodeWriter writer = Factories.MoveCommandWriterFactory.CreateCodeWriter(sector);
        writer.WriteTo(_current);
      }

      private void WriteMoveHeader(Curve sector)
      {
        ICodeWriter writer = Factories.MoveCommandWriterFactory.CreateCodeWriter(sector);
        writer.WriteHeaderTo(_current);
      }

      /// <summary>
      /// For the plain sine curve, the MoveDistance property is taken from ExcitationDistance.
      /// </summary>
      public bool ApplyOn(Models.SinCurve sector)
      {
        WriteCommonProperties(sector);

 
                  // write the sector-specific properties
                SectorWriter.WriteProperty("MoveDistance", sector.ExcitationDistance, _current, 1);

        WriteMoveHeader(sector);

        WriteOutput(sector);

        
        WriteMove(sector);



        return true;
      }

      public bool ApplyOn(Models.SinSpeedCurve sector)
      {
        WriteCommonProperties(sector);

                // write the sector-specific properties
                SectorWriter.WriteProperty("BaseDistance", sector.BaseDistance, _current, 1);
                SectorWriter.WriteProperty("ExcitationDistance", sector.ExcitationDistance, _current, 1);

        WriteMoveHeader(sector);

        WriteOutput(sector);

        WriteMove(sector);

        return true;

      }

      /// <summary>
      /// Here MoveDistance comes from BaseDistance instead; SectorConverter moves this same value
      /// into ExcitationDistance when it builds the offset form.
      /// </summary>
      public bool ApplyOn(Models.SinConstCurve sector)
      {
        WriteCommonProperties(sector);

 
                  // write the sector-specific properties
                SectorWriter.WriteProperty("MoveDistance", sector.BaseDistance, _current, 1);
                SectorWriter.WriteProperty("LeadIn%", sector.LeadIn, _current, 1);
                SectorWriter.WriteProperty("LeadOut%", sector.LeadOut, _current, 1);


        WriteMoveHeader(sector);

        WriteOutput(sector);

        WriteMove(sector);

        return true;
      }


      public bool ApplyOn(Models.OffsetSinCurve sector)
      {
        WriteCommonProperties(sector);

 
                  // write the sector-specific properties
                SectorWriter.WriteProperty("MoveDistance", sector.ExcitationDistance, _current, 1);
                SectorWriter.WriteProperty("LeadIn%", sector.LeadIn, _current, 1);
                SectorWriter.WriteProperty("LeadOut%", sector.LeadOut, _current, 1);


        WriteMoveHeader(sector);

        WriteOutput(sector);

        WriteMove(sector);

        return true;
      }

      public bool ApplyOn(Models.OffsetSinSpeedCurve sector)
      {
        WriteCommonProperties(sector);


                // write the sector-specific fields

                SectorWriter.WriteProperty("MoveDistance", sector.BaseDistance, _current, 1);
                SectorWriter.WriteProperty("ExcitationDistance", sector.ExcitationDistance, _current, 1);
                SectorWriter.WriteProperty("LeadIn%", sector.LeadIn, _current, 1);
                SectorWriter.WriteProperty("LeadOut%", sector.LeadOut, _current, 1);

        WriteMoveHeader(sector);

        WriteOutput(sector);

        WriteMove(sector);

        return true;
      }


      /// <summary>
      /// Writes the four offset-sine settings plus the two idle percentages; SectorConverter sets
      /// both idle values to 0 for curves it converts from SinConstCurve.
      /// </summary>
      public bool ApplyOn(OffsetSinSpeedConstCurve sector)
      {
        WriteCommonProperties(sector);

 
                
                SectorWriter.WriteProperty("MoveDistance", sector.BaseDistance, _current, 1);
                SectorWriter.WriteProperty("ExcitationDistance", sector.ExcitationDistance, _current, 1);
                SectorWriter.WriteProperty("LeadIn%", sector.LeadIn, _current, 1);
                SectorWriter.WriteProperty("LeadOut%", sector.LeadOut, _current, 1);

                  // write the sector-specific properties
                SectorWriter.WriteProperty("IdleIn%", sector.IdleIn, _current, 1);
                SectorWriter.WriteProperty("IdleOut%", sector.IdleOut, _current, 1);

        WriteMoveHeader(sector);

        WriteOutput(sector);

        WriteMove(sector);

        return true;
      }

      /// <summary>
      /// Piecewise curves write their own property set in place of WriteCommonProperties, adding
      /// logical X limits and the cam link input, and every control point becomes a Segment
      /// numbered from 0.
      /// </summary>
      public bool ApplyOn(Models.PiecewiseCurve sector)
      {
        // write all properties to the output
        SectorWriter.WriteProperty("ProfileClass", sector.ProfileClass, _current, 1);
        SectorWriter.WriteProperty("ProgrammingLanguage", sector.ProgrammingLanguage, _current, 1);
        SectorWriter.WriteProperty("ProfileName", sector.Name, _current, 1);
        SectorWriter.WriteProperty("ID", sector.ID, _current, 1);



        SectorWriter.WriteProperty("OutputType", sector.OutputType, _current, 1);
        SectorWriter.WriteProperty("MinLogicalX", sector.MinLogicalX, _current, 1);
        SectorWriter.WriteProperty("MaxLogicalX", sector.MaxLogicalX, _current, 1);
        SectorWriter.WriteProperty("CamLinkInput", sector.CamLinkInput, _current, 1);

        uint currentIndex = 0;
        foreach (PiecewiseProfileControlPoint cp in sector.ControlPoints)
        {
          SectorWriter.WriteProperty("Segment", cp.ToString(currentIndex), _current, 1);
          currentIndex++;
        }

        if (sector.TableStart >= 0 && sector.TableStart != UInt32.MaxValue)
        {
                SectorWriter.WriteProperty("TableStart", sector.TableStart, _current, 1);
                SectorWriter.WriteProperty("TableLength", sector.TableLength, _current, 1);
        }


        WriteMoveHeader(sector);

        WriteOutput(sector);

        WriteMove(sector);

        return true;


      }

      /// <summary>
      /// The three time-locked curve types differ only in the control point type handed to the
      /// shared writer.
      /// </summary>
      public bool ApplyOn(Models.AccelerationCurve sector)
      {
        WriteTimeLockedIntervalCurve<AccelerationCurve,AccelerationControlPoint>(sector);
        return true;


      }

       public bool ApplyOn(Models.SpeedCurve sector)
      {
        WriteTimeLockedIntervalCurve<SpeedCurve,SpeedControlPoint>(sector);
        return true;

      }

      public bool ApplyOn(Models.PositionCurve sector)
      {
        WriteTimeLockedIntervalCurve<PositionCurve,PositionControlPoint>(sector);
        return true;

      }


    }

    

  }
}
