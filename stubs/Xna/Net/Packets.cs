// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Net PacketWriter and PacketReader (real binary data;
// written from the game's calls).
using System.IO;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// Builds a packet; SendData takes its data and empties it.
    /// </summary>
    public class PacketWriter : BinaryWriter
    {
        /// <summary>Creates an empty writer.</summary>
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        /// <summary>Writes a vector as three floats.</summary>
        public void Write(Vector3 value)
        {
            Write(value.X);
            Write(value.Y);
            Write(value.Z);
        }

        internal byte[] TakeData()
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }
    }

    /// <summary>
    /// Reads a received packet.
    /// </summary>
    public class PacketReader : BinaryReader
    {
        /// <summary>Creates an empty reader.</summary>
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        /// <summary>The packet's size in bytes.</summary>
        public int Length
        {
            get { return (int)BaseStream.Length; }
        }

        /// <summary>The read position in bytes.</summary>
        public int Position
        {
            get { return (int)BaseStream.Position; }
            set { BaseStream.Position = value; }
        }

        /// <summary>Reads a vector written as three floats.</summary>
        public Vector3 ReadVector3()
        {
            float x = ReadSingle();
            float y = ReadSingle();
            return new Vector3(x, y, ReadSingle());
        }

        internal void Load(byte[] packet)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(packet, 0, packet.Length);
            stream.Position = 0;
        }
    }
}
