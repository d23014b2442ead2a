/*
 * Persists objects to files with BinaryFormatter and computes two small checksums as HashAlgorithm
 * subclasses. BinarySerialize writes a whole object graph to a path and reads it back, returning
 * the default value when the file is absent. XORChksum and CRC16 each keep a running value in an
 * instance field. HashCore folds bytes into it, HashFinal turns it into the hash bytes, and
 * Initialize restores the starting value so the same object can begin a new sum. XORChksum also
 * offers a static helper that runs one pass on a fresh instance.
 */
namespace Torbetor.Common
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Runtime.Serialization.Formatters.Binary;
    /// <summary>
    /// 二进制序列化
    /// </summary>
    public class BinarySerialize
    {
        /// <summary>
        /// Writes obj to strFilePath, replacing any file already there; the using block closes the
        /// stream even when serialization throws.
        /// </summary>
        public static void Serialize<T>(T obj, string strFilePath)
        {
            FileInfo fi = new FileInfo(strFilePath);
            if (fi.Exists)
            {
                fi.Delete();
            }
            using (FileStream fs = new FileStream(strFilePath, FileMode.Create))
            {
                // BinaryFormatter writes the whole graph reachable from obj, so every type in it
                // must be marked [Serializable] or Serialize throws a SerializationException.
                BinaryFormatter formatter = new BinaryFormatter();

                formatter.Serialize(fs, obj);
            }
               
            
        }
        /// <summary>
        /// Reads back an object written by Serialize; the root object in the stream must be
        /// castable to T.
        /// </summary>
        public static T DeSerialize<T>(string filePath)
        {
            FileInfo fi = new FileInfo(filePath);
            if (!fi.Exists)
            {
                // A missing file is not an error: the caller gets default(T), which is null for
                // class types, and must handle that.
                return default(T);
            }
           T obj = default(T);
           // Failures opening the file happen before the try, so they reach the caller with their
           // original exception type.
           using (FileStream fs = new FileStream(filePath, FileMode.Open))
           {
                BinaryFormatter formatter = new BinaryFormatter();

                try
                {
                    // The cast is inside the try, so a file holding another type goes through the
                    // same catch as a corrupt stream.
                    obj = (T)formatter.Deserialize(fs);
                }
                catch (Exception exception)
                {
                    // What reaches the caller is a plain Exception carrying only the message, so
                    // it cannot be caught by its original type, and the inner exception and stack
                    // trace are not kept.
                    throw new Exception(exception.Message);
                }
           }
            return obj;
        }
    }

    /// <summary>
    /// Checksum whose value is the XOR of every input byte; it can be driven through ComputeHash or
    /// through ComputeChkSum below.
    /// </summary>
    public class XORChksum : HashAlgorithm
    {
        /// <summary> 
        ///校验方式为所有数据进行异或运算  
        /// </summary> 
        private uint xorValue = 0; 

       /// <summary>
       /// The 8-bit size matches the single byte that HashFinal returns.
       /// </summary>
       public XORChksum() 
        { 
 
            /// <summary> 
            /// 异或校验为最终值为8位
            /// </summary> 
            this.HashSizeValue = 8; 
 
            /// <summary> 
            /// 异或运算值初始化为 0
            /// </summary> 
            this.xorValue = 0; 
        } 
 
        /// <summary> 
        /// 重载HashAlgorithm中HashCore方法，实现自定义校验方式
        /// </summary> 

       protected override void HashCore(byte[] array, int ibStart, int cbSize)
       {
           for (int j = ibStart; j < (cbSize + ibStart); j++)
           {
               // Bytes only touch the low 8 bits, so xorValue stays within 0..0xFF and the byte
               // cast in HashFinal loses nothing; bytes 0x12 then 0x34 give 0x26, and a byte XORed
               // in twice cancels out.
               this.xorValue = (this.xorValue ^ array[j]);
           }
       }

        /// <summary> 
        /// 如需不是异或运算则需重载 HashFinal
        /// </summary> 
       protected override byte[] HashFinal()
       {
           // Convert the result to the 8-bit hash (HashSizeValue). 
           this.HashValue = new byte[] { (byte)xorValue };

           // Return the hash. 
           return this.HashValue;
       }

       /// <summary> 
       /// 初始化
       /// </summary> 
       public override void Initialize()
       {
           // Implementation should initialize all fields to their default value. 
           xorValue = 0;
       }

        // This is the only thing that the user will need to use. 
       public static byte[] ComputeChkSum(byte[] array, int ibStart, int cbSize)
       {
           // A fresh instance starts at zero, so no Initialize call is needed; HashCore is called
           // directly, so ibStart and cbSize must lie inside array or the indexer throws.
           using (var chksum = new XORChksum())
           {
                chksum.HashCore(array, ibStart, cbSize);
                // The result is always four bytes, with the checksum in byte 0 and zeros after it:
                // input {0x12, 0x34} yields {0x26, 0x00, 0x00, 0x00}.
                var byt = new byte[4];
                chksum.HashFinal().CopyTo(byt, 0);
                return byt;
           }
       }
    }

    /// <summary>
    /// crc校验方式,注：未去进一步验证校验值精确性
    /// </summary>
    public class CRC16 : HashAlgorithm
    {
        /// <summary>
        /// crc校验初始化方式
        /// </summary>
       const UInt32 CRC16_MASK = 0xFFFF;
       /// <summary>
       /// crc校验结果
       /// </summary>
       UInt32 crcValue;

       /// <summary>
       /// crc校验码表
       /// </summary>
       static UInt32[] CRC16Table = {
               0x0000, 0x1189, 0x2312, 0x329B, 0x4624, 0x57AD, 0x6536, 0x74BF,
               0x8C48, 0x9DC1, 0xAF5A, 0xBED3, 0xCA6C, 0xDBE5, 0xE97E, 0xF8F7,
               0x1081, 0x0108, 0x3393, 0x221A, 0x56A5, 0x472C, 0x75B7, 0x643E,
               0x9CC9, 0x8D40, 0xBFDB, 0xAE52, 0xDAED, 0xCB64, 0xF9FF, 0xE876,
               0x2102, 0x308B, 0x0210, 0x1399, 0x6726, 0x76AF, 0x4434, 0x55BD,
               0xAD4A, 0xBCC3, 0x8E58, 0x9FD1, 0xEB6E, 0xFAE7, 0xC87C, 0xD9F5,
               0x3183, 0x200A, 0x1291, 0x0318, 0x77A7, 0x662E, 0x54B5, 0x453C,
               0xBDCB, 0xAC42, 0x9ED9, 0x8F50, 0xFBEF, 0xEA66, 0xD8FD, 0xC974,
               0x4204, 0x538D, 0x6116, 0x709F, 0x0420, 0x15A9, 0x2732, 0x36BB,
               0xCE4C, 0xDFC5, 0xED5E, 0xFCD7, 0x8868, 0x99E1, 0xAB7A, 0xBAF3,
               0x5285, 0x430C, 0x7197, 0x601E, 0x14A1, 0x0528, 0x37B3, 0x263A,
               0xDECD, 0xCF44, 0xFDDF, 0xEC56, 0x98E9, 0x8960, 0xBBFB, 0xAA72,
               0x6306, 0x728F, 0x4014, 0x519D, 0x2522, 0x34AB, 0x0630, 0x17B9,
               0xEF4E, 0xFEC7, 0xCC5C, 0xDDD5, 0xA96A, 0xB8E3, 0x8A78, 0x9BF1,
               0x7387, 0x620E, 0x5095, 0x411C, 0x35A3, 0x242A, 0x16B1, 0x0738,
               0xFFCF, 0xEE46, 0xDCDD, 0xCD54, 0xB9EB, 0xA862, 0x9AF9, 0x8B70,
               0x8408, 0x9581, 0xA71A, 0xB693, 0xC22C, 0xD3A5, 0xE13E, 0xF0B7,
               0x0840, 0x19C9, 0x2B52, 0x3ADB, 0x4E64, 0x5FED, 0x6D76, 0x7CFF,
               0x9489, 0x8500, 0xB79B, 0xA612, 0xD2AD, 0xC324, 0xF1BF, 0xE036,
               0x18C1, 0x0948, 0x3BD3, 0x2A5A, 0x5EE5, 0x4F6C, 0x7DF7, 0x6C7E,
               0xA50A, 0xB483, 0x8618, 0x9791, 0xE32E, 0xF2A7, 0xC03C, 0xD1B5,
               0x2942, 0x38CB, 0x0A50, 0x1BD9, 0x6F66, 0x7EEF, 0x4C74, 0x5DFD,
               0xB58B, 0xA402, 0x9699, 0x8710, 0xF3AF, 0xE226, 0xD0BD, 0xC134,
               0x39C3, 0x284A, 0x1AD1, 0x0B58, 0x7FE7, 0x6E6E, 0x5CF5, 0x4D7C,
               0xC60C, 0xD785, 0xE51E, 0xF497, 0x8028, 0x91A1, 0xA33A, 0xB2B3,
               0x4A44, 0x5BCD, 0x6956, 0x78DF, 0x0C60, 0x1DE9, 0x2F72, 0x3EFB,
               0xD68D, 0xC704, 0xF59F, 0xE416, 0x90A9, 0x8120, 0xB3BB, 0xA232,
               0x5AC5, 0x4B4C, 0x79D7, 0x685E, 0x1CE1, 0x0D68, 0x3FF3, 0x2E7A,
               0xE70E, 0xF687, 0xC41C, 0xD595, 0xA12A, 0xB0A3, 0x8238, 0x93B1,
               0x6B46, 0x7ACF, 0x4854, 0x59DD, 0x2D62, 0x3CEB, 0x0E70, 0x1FF9,
               0xF78F, 0xE606, 0xD49D, 0xC514, 0xB1AB, 0xA022, 0x92B9, 0x8330,
               0x7BC7, 0x6A4E, 0x58D5, 0x495C, 0x3DE3, 0x2C6A, 0x1EF1, 0x0F78
           };

       /// <summary>
       /// Reports a 16-bit hash and starts the running value at CRC16_MASK, 0xFFFF.
       /// </summary>
       public CRC16()
       {
			this.HashSizeValue = 16;  
            crcValue = CRC16_MASK;  
       }  

       /// <summary>
       /// 重载本地计算方法，实现进行一定的位运算以及对应校验码对应方式
       /// </summary>
       protected override void HashCore(byte[] array, int ibStart, int cbSize)
       {   
            // Pre-decrementing cbSize runs the body exactly cbSize times; a count of 0 or less
            // does nothing, and ibStart advances only in this local copy.
            while ( (cbSize=cbSize-1)>=0)  
            {  
                // Table-driven step: the low byte of the running value XOR the input byte picks
                // one of 256 entries, which is XORed with the value shifted right 8 bits. From
                // 0xFFFF with input 0x31, the index is 0xCE and the new value is CRC16Table[0xCE]
                // ^ 0x00FF. Entries and the shifted value both fit in 16 bits, so crcValue stays
                // within 0..0xFFFF.
                crcValue = CRC16Table[((int)crcValue ^ array[ibStart++]) & 0xff] ^ (crcValue >> 8);
            }  
        }  
  
        protected override byte[] HashFinal()  
        {  
            // Emits the value high byte first with no final XOR, so a running value of 0x1234
            // becomes {0x12, 0x34}.
            this.HashValue = new byte[] { (byte)((crcValue >> 8) & 0xff), (byte)(crcValue & 0xff) };
            return this.HashValue;  
        }  
  
        public override void Initialize()  
        {  
            // Restores the 0xFFFF start so the next computation does not continue from the
            // previous CRC.
            crcValue = CRC16_MASK;  
        }
    }
}
