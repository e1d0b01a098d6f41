/*
 * Turns a collection of EtherCAT PDO entries into display text for WPF bindings. Convert chooses
 * between two static formatters depending on whether the binding supplies a ConverterParameter.
 * One formatter produces a comma-joined list of abbreviations in the collection's own order. The
 * other produces an index-sorted listing with one line per entry, showing its description and
 * length. Both formatters return an empty string for null or empty input, and the converter works
 * one way only because ConvertBack ignores its value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Data;

using Jalvador.BaseLib;
using static Jalvador.CommunicationsLibrary.ETHERCAT;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// This class converts a List of PDOEntry_t into the appropriate strings. Based on whether a parameter is given the appropriate string is produced
    /// </summary>

    public class EtherCATPDOConverter : Singleton<EtherCATPDOConverter>, IValueConverter
    {
        //Parameters are to select the type of string produced
        // No parameter: To Short String - used in table
        // Any parameter: To Multiline string - used in slave view
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The `as` cast yields null when the bound value is not a sequence of PDOEntry_t, so a
            // non-null value of another type reaches the formatters as null and is shown as an
            // empty string.
            IEnumerable<PDOEntry_t> Entries = value as IEnumerable<PDOEntry_t>;

            // The null check is on the raw value, not on the cast result; a null source leaves the
            // target property unchanged instead of clearing it.
            if (value == null)
            {
                return Binding.DoNothing;
            }

            // Only nullness matters here: any supplied parameter, even an empty string or false,
            // selects the multiline form.
            if (parameter == null)
            {
                return PDOs2ShortString(Entries);
            }
            else
            {
                return PDOs2MultiLineString(Entries);
            }

        }

//Conversion back from target to source is not supported
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returning Binding.DoNothing means edits in the target are never pushed back to the
            // source, even in a two-way binding.
            return Binding.DoNothing;
        }

        /// <summary>
        /// Converts to a short string with abbreviations, separated by commas
        /// </summary>
        // Values 0x1000 and above use the following definitions:
        // SW   : 4096 (1000) MASTER_PDO_STATUSWORD
        // AP   : 4097 (1001) MASTER_PDO_ACTUALPOSITION
        // ADP  : 4105 (1009) MASTER_PDO_ACTUALDEMANDPOSITION
        // ASP  : 4106 (100A) MASTER_PDO_ACTUALSTOPPOSITION
        // NSW  : 4118 (1016) MASTER_PDO_NEXTSTATUSWORD

        // CW   : 8192 (2000) MASTER_PDO_CONTROLWORD
        // TP   : 8193 (2001) MASTER_PDO_TARGETPOSITION
        // TS   : 8194 (2002) MASTER_PDO_TARGETSPEED
        // TT   : 8195 (2003) MASTER_PDO_TARGETTORQUE
        // TUSL : 8206 (200E) MASTER_PDO_TORQUEUPPERSOFTLIMIT
        // TLSL : 8207 (200F) MASTER_PDO_TORQUELOWERSOFTLIMIT
        // TPF  : 8208 (2010) MASTER_PDO_TORQUEPROPORTIONALFACTOR
        // PTL  : 8209 (2011) MASTER_PDO_EXTERNALTORQUELIMIT
        // NTL  : 8210 (2012) MASTER_PDO_EXTERNALTORQUELIMITNEG
        // TDV  : 8211 (2013) MASTER_PDO_TARGETDEMANDVALUE
        // NCW  : 8212 (2014) MASTER_PDO_NEXTCONTROLWORD

        // SW   : 4096 (1000) MASTER_PDO_STATUSWORD
        // AP   : 4097 (1001) MASTER_PDO_ACTUALPOSITION
        // AS   : 4098 (1002) MASTER_PDO_ACTUALSPEED
        // AT   : 4099 (1003) MASTER_PDO_ACTUALTORQUE
        // CW   : 8192 (2000) MASTER_PDO_CONTROLWORD
        // TP   : 8193 (2001) MASTER_PDO_TARGETPOSITION
        // TS   : 8194 (2002) MASTER_PDO_TARGETSPEED
        // TT   : 8195 (2003) MASTER_PDO_TARGETTORQUE
        
        public static string PDOs2ShortString(IEnumerable<PDOEntry_t> entries)
        {
            StringBuilder builder = new StringBuilder();
            // Despite its name, this flag becomes true once the first entry has been written, so
            // it marks "something already appended" and controls the separator.
            bool isFirst = false;

            // Null and empty both yield an empty string; with a non-empty sequence the input is
            // enumerated once here by Any and again by the loop.
            if ((entries == null) || (!entries.Any()))
            {
                return String.Empty;
            }

            foreach (PDOEntry_t entry in entries)
            {
                // A comma with no space goes before every entry except the first, e.g. entries of
                // types MapSw, CW and TP give "SW,CW,TP".
                if (isFirst)
                {
                    builder.Append(",");
                }
                isFirst = true;

                string strPDO;
                // Entries keep their input order here, unlike the multiline form, which sorts by
                // Index.
                switch (entry.Type)
                {
                    // The plain SW type is shown as "p", while MapSw is the one that is shown as
                    // "SW".
                    case PDOType_e.SW:
                        strPDO = "p";
                        break;
                    case PDOType_e.PTR:
                        strPDO = "ptr";
                        break;
                    case PDOType_e.MapSw:
                        strPDO = "SW";
                        break;
                    case PDOType_e.MapAp:
                        strPDO = "AP";
                        break;
                    case PDOType_e.MapEnc:
                        strPDO = "ENC";
                        break;
                    case PDOType_e.MapAs:
                        strPDO = "AS";
                        break;
                    case PDOType_e.MapAt:
                        strPDO = "AT";
                        break;
                    case PDOType_e.MapDi:
                        strPDO = "DI";
                        break;
                    case PDOType_e.MapAi:
                        strPDO = "AI";
                        break;
                    case PDOType_e.MapAVm:
                        strPDO = "AVm";
                        break;
                    case PDOType_e.MapAVi:
                        strPDO = "AVi";
                        break;
                    case PDOType_e.MapAVu:
                        strPDO = "AVu";
                        break;
                    case PDOType_e.MapADP:
                        strPDO = "ADP";
                        break;
                    case PDOType_e.MapASP:
                        strPDO = "ASP";
                        break;
                    case PDOType_e.MapACM:
                        strPDO = "ACM";
                        break;
                    case PDOType_e.MapAFE:
                        strPDO = "AFE";
                        break;
                    case PDOType_e.MapAC:
                        strPDO = "AC";
                        break;
                    case PDOType_e.MapTPS:
                        strPDO = "TPS";
                        break;
                    case PDOType_e.MapTP11:
                        strPDO = "TP11";
                        break;
                    case PDOType_e.MapTP12:
                        strPDO = "TP12";
                        break;
                    case PDOType_e.MapTP21:
                        strPDO = "TP21";
                        break;
                    case PDOType_e.MapTP22:
                        strPDO = "TP22";
                        break;
                    case PDOType_e.MapADV:
                        strPDO = "ADV";
                        break;
                    case PDOType_e.MapDVST:
                        strPDO = "DVST";
                        break;
                    case PDOType_e.MapNSW:
                        strPDO = "NSW";
                        break;
                    case PDOType_e.CW:
                        strPDO = "CW";
                        break;
                    case PDOType_e.TP:
                        strPDO = "TP";
                        break;
                    case PDOType_e.TS:
                        strPDO = "TS";
                        break;
                    case PDOType_e.TT:
                        strPDO = "TT";
                        break;
                    case PDOType_e.DO:
                        strPDO = "DO";
                        break;
                    case PDOType_e.AO:
                        strPDO = "AO";
                        break;
                    case PDOType_e.MapTVm:
                        strPDO = "TVm";
                        break;
                    case PDOType_e.MapTVi:
                        strPDO = "TVi";
                        break;
                    case PDOType_e.MapTVu:
                        strPDO = "TVu";
                        break;
                    case PDOType_e.MapTDP:
                        strPDO = "TDP";
                        break;
                    case PDOType_e.MapTSP:
                        strPDO = "TSP";
                        break;
                    // TCM, MapTCM and MapTCM2 all produce the same "TCM" text, so these three
                    // types cannot be told apart in the short string.
                    case PDOType_e.TCM:
                        strPDO = "TCM";
                        break;
                    case PDOType_e.MapTCM:
                        strPDO = "TCM";
                        break;
                    case PDOType_e.MapTCM2:
                        strPDO = "TCM";
                        break;
                    case PDOType_e.MapTUSL:
                        strPDO = "TUSL";
                        break;
                    case PDOType_e.MapTLSL:
                        strPDO = "TLSL";
                        break;
                    case PDOType_e.MapTPF:
                        strPDO = "TPF";
                        break;
                    case PDOType_e.PTL:
                        strPDO = "PTL";
                        break;
                    case PDOType_e.NTL:
                        strPDO = "NTL";
                        break;
                    case PDOType_e.MapTDV:
                        strPDO = "TDV";
                        break;
                    case PDOType_e.MapNCW:
                        strPDO = "NCW";
                        break;
                    // Any type without a case, including values added to the enum later, shows as
                    // "?" instead of throwing, so the list length still matches the entry count.
                    default:
                        strPDO = "?";
                        break;
                }

                builder.Append(strPDO);
            }

            // No trailing separator is left because commas are only written before entries.
            return builder.ToString();
        }
        /// <summary>
        /// Returns a string containing one PDOEntry_t per line with its index, description and length
        /// Useful for the extra large tooltip
        /// </summary>
        /// <param name="entries">List of PDOEntry to be formatted</param>
        /// <returns>String containing one line per entry</returns>
        public static string PDOs2MultiLineString(IEnumerable<PDOEntry_t> entries)
        {
            StringBuilder builder = new StringBuilder();
            // As in the short form, this flag only records that a line has already been written,
            // so a separator is needed before the next one.
            bool isFirst = false;

            // Null or empty input gives an empty string, so the tooltip shows nothing instead of a
            // blank line.
            if ((entries == null) || (!entries.Any()))
            {
                return String.Empty;
            }

            // OrderBy is a stable sort, so entries with equal Index keep their input order; ToList
            // materializes the sorted sequence before the loop starts appending.
            foreach (PDOEntry_t entry in entries.OrderBy(e => e.Index).ToList())
            {
                if (isFirst)
                {
                    // The line break is written before each entry after the first, so the result
                    // has no trailing newline.
                    builder.Append('\n');
                }

                isFirst = true;
                // Index is appended as its own ToString form; an entry whose Index appends as 4096
                // with Description "Statusword" and Length 2 becomes the line "4096: Statusword (2
                // bytes)".
                builder.Append(entry.Index);
                builder.Append(": ");
                builder.Append(entry.Description);
                builder.Append(" (");
                // The Length value is written unchanged, and the code always labels it with the
                // word "bytes".
                builder.Append(entry.Length);
                builder.Append(" bytes)");
            }

            // For two entries with Index values 8193 and 4096, the result has two lines, with the
            // 4096 line first because of the sort.
            return builder.ToString();
        }
    }
}
