namespace Jalvador.PlugIns.AgileDrive.Properties {
    public partial class Parameters {
        
        public static string Str_AxisA_Pn1241_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1241_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1242_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1242_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1243_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1243_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1243_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1243_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1244_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1244_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1244_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1244_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1245_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1245_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1246_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1246_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1247_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1247_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1248_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1248_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1248_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1248_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1249_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1249_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn125_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn125_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn125_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn125_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1250_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1250_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1251_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1251_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1251_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1251_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1252_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1252_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1253_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1253_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1254_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1254_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1254_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1254_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1255_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1255_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1256_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1256_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1257_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1257_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1257_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1257_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1258_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1258_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1258_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1258_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1259_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1259_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1259_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1259_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn126_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn126_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn126_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn126_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1260_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1260_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1260_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1260_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1261_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1261_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1261_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1261_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1262_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1262_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1262_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1262_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1263_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1263_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1263_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1263_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1264_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1264_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1264_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1264_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1265_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1265_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1265_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1265_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1266_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1266_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1266_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1266_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1267_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1267_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1267_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1267_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1268_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1268_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1268_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1268_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1269_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1269_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1269_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1269_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1270_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1270_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1270_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1270_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1271_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1271_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1271_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1271_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1272_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1272_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1272_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1272_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1273_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1273_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1273_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1273_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1274_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1274_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1274_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1274_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1275_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1275_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1275_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1275_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1276_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1276_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1276_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1276_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1277_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1277_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1277_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1277_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1278_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1278_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1278_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1278_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1279_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1279_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1279_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1279_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1280_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1280_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1280_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1280_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1281_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1281_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1281_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1281_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1282_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1282_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1282_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1282_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1283_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1283_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1283_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1283_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1284_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1284_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1284_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1284_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1285_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1285_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1285_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1285_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1286_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1286_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1286_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1286_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1287_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1287_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1287_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1287_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1288_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1288_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1288_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1288_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1289_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1289_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1289_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1289_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1290_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1290_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1290_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1290_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1291_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1291_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1291_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1291_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1292_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1292_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1292_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1292_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1293_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1293_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1293_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1293_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1294_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1294_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1294_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1294_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1295_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1295_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1295_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1295_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1296_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1296_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1296_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1296_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1297_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1297_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1297_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1297_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1298_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1298_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1298_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1298_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1299_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1299_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1299_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1299_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1300_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1300_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1300_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1300_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1301_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1301_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1301_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1301_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1302_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1302_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1302_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1302_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1303_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1303_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1303_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1303_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1304_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1304_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1304_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1304_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1305_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1305_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1305_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1305_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1306_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1306_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1306_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1306_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1307_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1307_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1307_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1307_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1308_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1308_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1308_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1308_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1309_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1309_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1309_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1309_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1310_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1310_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1310_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1310_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1311_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1311_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1311_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1311_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1312_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1312_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1312_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1312_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1313_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1313_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1313_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1313_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1314_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1314_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1315_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1315_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1315_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1315_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1316_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1316_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1316_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1316_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1317_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1317_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1317_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1317_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1318_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1318_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1318_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1318_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1319_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1319_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1319_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1319_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1320_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1320_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1320_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1320_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1321_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1321_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1321_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1321_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1322_0_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1322_0_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1322_0_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1322_0_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1322_1_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1322_1_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1322_1_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1322_1_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1322_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1322_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1322_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1322_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1323_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1323_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1323_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1323_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1324_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1324_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1324_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1324_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1326_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1326_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn1326_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn1326_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn136_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn136_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn136_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn136_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn137_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn137_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn137_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn137_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn139_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn139_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn139_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn139_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn140_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn140_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn140_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn140_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn160_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn160_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn160_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn160_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn161_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn161_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn161_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn161_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn162_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn162_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn162_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn162_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn163_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn163_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn163_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn163_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn164_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn164_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn164_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn164_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn172_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn172_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn172_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn172_Name", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn173_Description {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn173_Description", resourceCulture);
            }
        }
        
        public static string Str_AxisA_Pn173_Name {
            get {
                return ResourceManager.GetString("Str_AxisA_Pn173_Name", resourceCulture);
            }
        }
    }
}
