// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Graphics.VertexBuffer and IndexBuffer (headless; written
// from the game's calls). The buffers keep their bytes, so data set is read back as written.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>Vertex data held as bytes.</summary>
    public class VertexBuffer
    {
        private readonly byte[] m_Data;

        /// <summary>A zeroed buffer of that size (3.1).</summary>
        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage)
        {
            m_Data = new byte[sizeInBytes];
        }

        /// <summary>Size in bytes (3.1).</summary>
        public int SizeInBytes { get { return m_Data.Length; } }

        /// <summary>Copies the structs' bytes to the start of the buffer.</summary>
        public void SetData<T>(T[] data) where T : struct
        {
            GraphicsData.Write(m_Data, 0, data, 0, data.Length);
        }

        /// <summary>Fills the array from the start of the buffer.</summary>
        public void GetData<T>(T[] data) where T : struct
        {
            GraphicsData.Read(m_Data, 0, data, 0, data.Length);
        }
    }

    /// <summary>Index data held as bytes.</summary>
    public class IndexBuffer
    {
        private readonly byte[] m_Data;

        /// <summary>A zeroed buffer of that size (3.1).</summary>
        public IndexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage, IndexElementSize elementSize)
        {
            m_Data = new byte[sizeInBytes];
        }

        /// <summary>Size in bytes (3.1).</summary>
        public int SizeInBytes { get { return m_Data.Length; } }

        /// <summary>Copies the indices' bytes to the start of the buffer.</summary>
        public void SetData<T>(T[] data) where T : struct
        {
            GraphicsData.Write(m_Data, 0, data, 0, data.Length);
        }

        /// <summary>Fills the array from the start of the buffer.</summary>
        public void GetData<T>(T[] data) where T : struct
        {
            GraphicsData.Read(m_Data, 0, data, 0, data.Length);
        }
    }

    /// <summary>Copies between struct arrays and the byte stores of buffers and textures.</summary>
    internal static class GraphicsData
    {
        /// <summary>Writes count structs from start at the byte offset; throws when they do not fit, as XNA does.</summary>
        public static void Write<T>(byte[] store, int offsetInBytes, T[] data, int startIndex, int elementCount) where T : struct
        {
            ReadOnlySpan<byte> bytes = MemoryMarshal.AsBytes(new ReadOnlySpan<T>(data, startIndex, elementCount));
            if (offsetInBytes + bytes.Length > store.Length)
            {
                throw new ArgumentException("The data is larger than the resource.");
            }
            bytes.CopyTo(new Span<byte>(store, offsetInBytes, bytes.Length));
        }

        /// <summary>Reads count structs from the byte offset into the array from start; throws past the end.</summary>
        public static void Read<T>(byte[] store, int offsetInBytes, T[] data, int startIndex, int elementCount) where T : struct
        {
            Span<byte> bytes = MemoryMarshal.AsBytes(new Span<T>(data, startIndex, elementCount));
            if (offsetInBytes + bytes.Length > store.Length)
            {
                throw new ArgumentException("More data was asked for than the resource holds.");
            }
            new ReadOnlySpan<byte>(store, offsetInBytes, bytes.Length).CopyTo(bytes);
        }
    }
}
