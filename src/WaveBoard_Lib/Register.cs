/*
 * Converts between raw 16-bit board register words and values, joining two words high word first
 * for 32-bit registers and applying an optional scale in both directions.
 */
using System;

namespace WaveBoard_Lib
{
    /// <summary>
    /// 波形板的一个寄存器（16位，大端；32位占两个，高字在前）
    /// </summary>
    public class Register
    {
        public int address;
        /// <summary>
        /// 占用的寄存器个数：1 或 2
        /// </summary>
        public int size;
        /// <summary>
        /// 比例：0 为整数，否则 data = 原始值 * scale
        /// </summary>
        public double scale;
        /// <summary>
        /// 未读取时为 null，之后为 int，有比例时为 double
        /// </summary>
        public object data = null;

        public Register(int address, int size = 1, double scale = 0)
        {
            this.address = address;
            this.size = size;
            this.scale = scale;
        }

        /// <summary>
        /// 从读到的寄存器字中取出本寄存器的数据
        /// </summary>
        internal void Set_Words(ushort[] words, int index)
        {
            long raw = words[index];
            if (this.size == 2)
            {
                // The high word is shifted up and the next word fills the low half, e.g. words
                // 0x0001, 0x0002 give raw 65538.
                raw = (raw << 16) | words[index + 1];
            }
            if (this.scale == 0)
            {
                // The cast keeps the low 32 bits, so a two-word value with its top bit set comes
                // out negative, while a single word stays 0..65535.
                this.data = (int)raw;
            }
            else
            {
                // The multiply is done in decimal, so raw 3 with scale 0.1 gives 0.3 rather than a
                // binary rounding artifact.
                this.data = (double)(raw * (decimal)this.scale);
            }
        }

        /// <summary>
        /// 把要写入的数据转为寄存器字
        /// </summary>
        internal void Get_Words(double value, ushort[] words, int index)
        {
            // Dividing by the scale reverses the read, e.g. value 12.34 with scale 0.1 gives
            // 123.4, which rounds to raw 123.
            long raw = (long)Math.Round(this.scale == 0 ? value : value / this.scale);
            if (this.size == 2)
            {
                // The ushort casts keep only the low 16 bits of each half, so a negative raw is
                // written as its two's complement.
                words[index] = (ushort)(raw >> 16);
                words[index + 1] = (ushort)raw;
            }
            else
            {
                words[index] = (ushort)raw;
            }
        }
    }
}
