namespace Jalvador.PlugIns.AgileDrive.Properties {
    public partial class Parameters {

        public static string Str_AxisA_Pn1145_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1145_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1146_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1146_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1146_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1146_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1147_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1147_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1147_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1147_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1148_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1148_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1148_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1148_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1149_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1149_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1149_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1149_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn115_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn115_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn115_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn115_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1150_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1150_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1150_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1150_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1151_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1151_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1151_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1151_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1152_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1152_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1152_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1152_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1153_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1153_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1154_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1154_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1154_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1154_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1155_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1155_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1155_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1155_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1156_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1156_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1156_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1156_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1157_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1157_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1157_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1157_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1158_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1158_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1159_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1159_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn116_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn116_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn116_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn116_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1160_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1160_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1161_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1161_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1162_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1162_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1163_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1163_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1164_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1164_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1165_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1165_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1166_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1166_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1167_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1167_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1168_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1168_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1169_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1169_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn117_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn117_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn117_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn117_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1170_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1170_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1171_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1171_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1172_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1172_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1173_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1173_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1174_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1174_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1174_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1174_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1175_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1175_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1175_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1175_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1176_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1176_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1176_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1176_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1177_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1177_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1177_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1177_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1178_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1178_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1178_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1178_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1179_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1179_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1179_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1179_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn118_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn118_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn118_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn118_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1180_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1180_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1180_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1180_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1181_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1181_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1181_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1181_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1182_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1182_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1182_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1182_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1183_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1183_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1183_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1183_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1184_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1184_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1184_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1184_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1185_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1185_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1185_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1185_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1186_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1186_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1186_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1186_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1187_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1187_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1187_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1187_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1188_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1188_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1188_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1188_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1189_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1189_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1189_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1189_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn119_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn119_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn119_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn119_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1190_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1190_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1190_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1190_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1191_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1191_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1191_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1191_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1192_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1192_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1192_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1192_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1193_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1193_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1193_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1193_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1194_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1194_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1194_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1194_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1195_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1195_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1195_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1195_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1196_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1196_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1196_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1196_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1197_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1197_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1197_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1197_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1198_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1198_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1198_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1198_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1199_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1199_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn120_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn120_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn120_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn120_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1200_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1200_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1201_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1201_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1201_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1201_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1202_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1202_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1202_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1202_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1203_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1203_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1203_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1203_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1204_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1204_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1204_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1204_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1205_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1205_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1205_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1205_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1206_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1206_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1206_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1206_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1207_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1207_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1207_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1207_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1208_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1208_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1208_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1208_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1209_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1209_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1209_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1209_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn121_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn121_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn121_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn121_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1210_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1210_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1210_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1210_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1211_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1211_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1211_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1211_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1212_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1212_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1212_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1212_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1213_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1213_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1213_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1213_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1214_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1214_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1215_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1215_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1216_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1216_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1217_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1217_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1217_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1217_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1218_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1218_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1218_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1218_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1219_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1219_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1219_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1219_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn122_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn122_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn122_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn122_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1220_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1220_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1220_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1220_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1221_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1221_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1221_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1221_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1222_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1222_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1222_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1222_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1223_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1223_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1223_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1223_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1224_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1224_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1224_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1224_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1225_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1225_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1225_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1225_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1226_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1226_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1226_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1226_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1227_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1227_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1227_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1227_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1228_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1228_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1228_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1228_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1229_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1229_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1229_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1229_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn123_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn123_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn123_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn123_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1230_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1230_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1230_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1230_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1231_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1231_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1232_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1232_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1232_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1232_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1233_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1233_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1233_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1233_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1234_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1234_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1234_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1234_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1235_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1235_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1235_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1235_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1236_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1236_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1236_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1236_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1237_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1237_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1237_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1237_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1238_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1238_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1238_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1238_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1239_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1239_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1239_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1239_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn124_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn124_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn124_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn124_Name", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1240_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1240_Description", resourceCulture);
            }
        }

        public static string Str_AxisA_Pn1240_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1240_Name", resourceCulture);
            }
        }
    }
}
