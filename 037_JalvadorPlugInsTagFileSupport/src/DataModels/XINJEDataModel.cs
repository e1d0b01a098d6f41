/*
 * Describes one row of a XINJE tag spreadsheet for Npoi.Mapper, which matches each property to the
 * sheet column whose header equals the Chinese text in its Column attribute, so those header
 * strings must match the sheet exactly.
 */
using Npoi.Mapper.Attributes;


namespace Jalvador.PlugIns.TagFileSupport.DataModels
{
    /// <summary>
    /// RegisterAddress, Offset and ByteCount map to int properties, so their cells must hold values
    /// convertible to integers, while every other column is kept as a string.
    /// </summary>
    public class XINJEDataModel
    {
        // 标签名称
        [Column("标签名称")]
        public string LabelName { get; set; }
        // 描述
        [Column("描述")]
        public string Description { get; set; }
        // 设备名称
        [Column("设备名称")]
        public string DeviceName { get; set; }
        // 设备类型
        [Column("设备类型")]
        public string DeviceType { get; set; }
        // 寄存器名
        [Column("寄存器名")]
        public string RegisterName { get; set; }
        // 寄存器地址
        [Column("寄存器地址")]
        public int RegisterAddress { get; set; }
        // 偏移量
        [Column("偏移量")]
        public int Offset { get; set; }
        // 字节数
        [Column("字节数")]
        public int ByteCount { get; set; }
        // 数据类型
        [Column("数据类型")]
        public string DataType { get; set; }
        // 数据格式
        [Column("数据格式")]
        public string DataFormat { get; set; }
    }
}
