/*
 * Provides helpers for updating drive firmware over Modbus. One polls the drive's update state
 * registers until the drive is no longer busy. Another packs a byte buffer into 16-bit registers,
 * and a third fills a byte buffer from a stream. Both loops check the communications context after
 * every read and throw OperationCanceledException when cancellation is requested. The nested enums
 * give the bit fields of the two update state registers.
 */
using System.IO;

using Jalvador.CommunicationsLibrary;
using Jalvador.ModbusLib.Models.Core;
using Jalvador.ModbusLib.Models.Interfaces;

namespace Jalvador.DrivesLib.Models.Modbus
{
    public class FirmwareUpdate
    {
        //DFU
        public static void WaitWhileBusy(IModbusClient modbusClient, ICommunicationsContext context, ushort[] buffer, ushort dfu_state_register_address)
        {
            bool keepWaiting = true;

            while (keepWaiting == true)
            {

                // Two registers are read into buffer, so it must hold at least two words, but only
                // the first is tested. Reads repeat back to back, with no delay, until the BUSY
                // bit (0x0002) clears.
                modbusClient.ReadHoldingRegisters((ushort)dfu_state_register_address, 2, buffer, context);

                if (context.Cancel)
                    throw new System.OperationCanceledException();

                if ((buffer[0] & (int)DFU_STATE_REG1.BUSY) == 0) //drive is not busy
                    keepWaiting = false;
            }
        }

        /// <summary>
        /// Packs byte pairs into registers; an odd trailing byte is paired with 0, e.g. 5 bytes
        /// fill 3 registers.
        /// </summary>
        public static void BytesToModbusRegisters(byte[] byteBuffer, int byteOffset, int byteCount, ushort[] buffer, int bufferOffset)
        {
            // (byteCount + 1) / 2 rounds up, so buffer needs that many free slots starting at
            // bufferOffset.
            for (int i = 0; i < (byteCount + 1) / 2; i++)
            {
                // The byte at the even index goes first into Word, and the byte after it goes
                // second.
                byte second = 2 * i + 1 < byteCount ? byteBuffer[byteOffset + 2 * i + 1] : (byte)0;
                buffer[bufferOffset + i] = Jalvador.ModbusLib.Models.Core.Encoder.Word(byteBuffer[byteOffset + 2 * i], second);
            }
        }

        public static void ReadIntoByteBuffer(byte[] byteBuffer, Stream stream, int countBytes, ICommunicationsContext context)
        {
            int totalBytesRead = 0;
            while (totalBytesRead < countBytes)
            {
                // Read may return fewer bytes than requested. The loop therefore keeps appending
                // at the next free index of byteBuffer, starting from 0, until countBytes have
                // arrived.
                totalBytesRead += stream.Read(byteBuffer, totalBytesRead, countBytes - totalBytesRead);

                if (context.Cancel)
                    throw new System.OperationCanceledException();
            }
        }


        #region XMP Firmware related regiter masks
        /// <summary>
        /// Several fields span more than one bit. Each VALUE_MASK selects a value inside one field:
        /// for example, DSP 0x000C and FPGA 0x0010 lie within DFU_MODE 0x001C, and 0x0080 lies
        /// within SIZE_CHECK 0x0180.
        /// </summary>
        public enum DFU_STATE_REG1
        {
            DFU = 0x0001,
            BUSY = 0x0002,
            DFU_MODE = 0x001C,
            DFU_MODE_UPDATE_DSP_VALUE_MASK = 0x000C,
            DFU_MODE_UPDATE_FPGA_VALUE_MASK = 0x0010,
            OPEN_FILE = 0x0060,
            SIZE_CHECK = 0x0180,
            SIZE_CHECK_VALUE_MASK = 0x0080,
            INFO_CHECK = 0x0600,
            INFO_CHECK_VALUE_MASK = 0x0200
        }

        /// <summary>
        /// Each stage occupies one nibble, and its VALUE_MASK is that nibble's lowest bit, for
        /// example CRC 0x0F00 with 0x0100.
        /// </summary>
        public enum DFU_STATE_REG2
        {
            ERASE = 0x000F,
            ERASE_VALUE_MASK = 0x0001,
            PROG = 0x00F0,
            PROG_VALUE_MASK = 0x0010,
            CRC = 0x0F00,
            CRC_VALUE_MASK = 0x0100,
            COPY = 0xF000,
            COPY_VALUE_MASK = 0x1000
        }
        #endregion
    }
}
