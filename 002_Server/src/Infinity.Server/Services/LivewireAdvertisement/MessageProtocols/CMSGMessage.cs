/*
 * Parses a binary tagged message into a CMSGMessage: a four-character ASCII ID, a 16-bit value
 * count, then that many entries, each a four-character key, a type byte and a payload that depends
 * on the type. Multi-byte integers arrive most significant byte first and are reversed before
 * BitConverter reads them, which matches a little-endian host. Nested messages are parsed
 * recursively, and each is stored as its own CMSGMessage value. The instance Deserialize hands
 * back a new object through its out parameter rather than filling itself in, and the static
 * overload wraps it for callers that start at index zero.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Infinity.Server.Services.LivewireAdvertisement.MessageProtocols
{
    public class CMSGMessage
    {
        /// <summary>
        /// Type codes as read from the wire; any code not listed here reaches the default branch,
        /// which stores no value.
        /// </summary>
        public enum DataTypes : byte
        {
            None = 0,
            UInt32 = 1,
            String = 2,
            ByteArray = 3,
            NestMessage = 6,
            Byte = 7,
            UInt16 = 8,
            UInt64 = 9
        }

        public int ADVT { get; set; } = 0;
        public IPAddress SourceAddress { get; set; }
        public string ID { get; set; } = null;
        /// <summary>
        /// Replaced wholesale by Deserialize's object initializer; Values hands out this same
        /// dictionary, so callers can still change its entries.
        /// </summary>
        private Dictionary<string, object> values = new Dictionary<string, object>();

        public Dictionary<string, object> Values
        {
            get
            {
                return this.values;
            }
        }

        /// <summary>
        /// Returns the index just past the bytes consumed, and the parsed result comes back through
        /// message. Truncated data makes an array index run out of range, which throws
        /// IndexOutOfRangeException.
        /// </summary>
        public int Deserialize(byte[] data, int offset, out object message)
        {
            int currentIndex = offset;
            // This local shadows the field and becomes the new message's values at the end.
            var values = new Dictionary<string, object>();

            //Get the message ID
            var id = Encoding.ASCII.GetString(new byte[] { data[currentIndex++], data[currentIndex++], data[currentIndex++], data[currentIndex++] });

            //get the # of values
            ushort numValues = BitConverter.ToUInt16(new byte[] { data[currentIndex + 1], data[currentIndex] }, 0);
            // The count bytes were swapped before reading, so 0x00 0x03 gives 3 on a little-endian
            // host; the index then moves past them.
            currentIndex += 2;

            //deserialize each value, putting it into the dictionary
            for (int i = 0; i < numValues; i++)
            {
                //get the value key
                var valueName = Encoding.ASCII.GetString(new byte[] { data[currentIndex++], data[currentIndex++], data[currentIndex++], data[currentIndex++] });
                // A "????" key consumes only its four key bytes; no type byte or payload is read
                // for it.
                if (valueName != "????") //skip if this is our null key
                {
                    object newValue = null;
                    //Get the data Type
                    DataTypes dataType = (DataTypes)data[currentIndex++];
                    // The type byte is already consumed; each case reads its own payload and moves
                    // currentIndex past it.
                    switch (dataType)
                    {
                        case DataTypes.NestMessage:
                            {
                                //get the message size
                                ushort messageLength = BitConverter.ToUInt16(new byte[] { data[currentIndex + 1], data[currentIndex + 0] }, 0);
                                currentIndex += 2;

                                //copy the data for the deserialize
                                byte[] messageBytes = new byte[messageLength];
                                Buffer.BlockCopy(data, currentIndex, messageBytes, 0, messageLength);
                                currentIndex += messageLength;
                                // The nested bytes are parsed as a standalone message from index
                                // 0. The recursion's return value is discarded because
                                // currentIndex was already advanced by messageLength.
                                Deserialize(messageBytes, 0, out newValue);
                                break;
                            }
                        case DataTypes.UInt16:
                            {
                                // Example: the bytes 0x01 0x2C are reversed and read as 300.
                                newValue = (UInt16)(BitConverter.ToUInt16(new byte[] { data[currentIndex + 1], data[currentIndex + 0] }, 0));
                                currentIndex += 2;
                                break;
                            }
                        case DataTypes.UInt32:
                            {
                                // Example: the bytes 0x00 0x00 0x01 0x00 are reversed and read as
                                // 256.
                                newValue = (UInt32)(BitConverter.ToUInt32(new byte[] { data[currentIndex + 3], data[currentIndex + 2], data[currentIndex + 1], data[currentIndex + 0] }, 0));
                                currentIndex += 4;
                                break;
                            }
                        case DataTypes.UInt64:
                            {
                                // All eight bytes are reversed, highest byte first on the wire,
                                // before BitConverter reads them.
                                newValue = (UInt64)(BitConverter.ToUInt64(new byte[] {data[currentIndex + 7], data[currentIndex + 6], data[currentIndex + 5], data[currentIndex + 4], 
                                                                                      data[currentIndex + 3], data[currentIndex + 2], data[currentIndex + 1], data[currentIndex + 0] }, 0));
                                currentIndex += 8;
                                break;
                            }

                        case DataTypes.Byte:
                            {
                                // A single byte is stored boxed as a byte, with no conversion.
                                newValue = data[currentIndex++];
                                break;
                            }
                        case DataTypes.ByteArray:
                            {
                                //get array size
                                UInt16 arrayCount = BitConverter.ToUInt16(new byte[] { data[currentIndex + 1], data[currentIndex + 0] }, 0);
                                currentIndex += 2;

                                // A zero count gives an empty array rather than null, so the key
                                // is still stored.
                                newValue = new Byte[arrayCount];
                                Buffer.BlockCopy(data, currentIndex, (byte[])newValue, 0, arrayCount);
                                currentIndex += arrayCount;
                                break;
                            }
                        case DataTypes.String:
                            {
                                //get our string string
                                //get the length
                                ushort strLength = BitConverter.ToUInt16(new byte[] { data[currentIndex + 1], data[currentIndex + 0] }, 0);
                                currentIndex += 2;

                                //get the string with the given length
                                newValue = Encoding.ASCII.GetString(data, currentIndex, strLength);
                                currentIndex += strLength;
                                break;
                            }
                        default:
                            {
                                // An unlisted code leaves newValue null, so nothing is added for
                                // this key.
                                break;
                            }
                    }
                    if (newValue != null)
                    {
                        // Dictionary.Add throws ArgumentException if the same key appears twice in
                        // one message.
                        values.Add(valueName, newValue);
                    }
                }
            }
            // A new instance is built, so ADVT and SourceAddress keep their defaults and the
            // instance the method was called on stays unchanged.
            message = new CMSGMessage
            {
                ID = id,
                values = values
            };

            return currentIndex;
        }

        /// <summary>
        /// Parses from the start of data and discards the end index.
        /// </summary>
        public static CMSGMessage Deserialize(byte[] data)
        {
            var message = new CMSGMessage();
            _ = message.Deserialize(data, 0, out object m);
            return (CMSGMessage)m;
        }

        public bool IsComplete()
        {
            return true;
        }
    }
}
