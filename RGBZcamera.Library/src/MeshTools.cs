/*
 * Fills OpenGL buffers for a grid mesh with one vertex per pixel. The vertex buffer holds points
 * (col, row, 0) in row-major order, and the index buffer holds two triangles per grid cell that
 * refer to those positions. An obsolete helper computes per-pixel normals from an image of 3D
 * points. Each method binds the given buffer, reads its size and grows it only if it is too small.
 * It then maps the buffer write-only, writes every element through a pointer and unmaps it.
 */
using System;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using VideoLib.Frames;

namespace RGBZcamera.Library
{
    public static class MeshTools
    {
        [Obsolete]
        public static unsafe void UpdateNormalBuffer(BitmapFrame bitmap, int normalBufferID)
        {
            int normalSize = 0;
            int pixelCount = bitmap.Width * bitmap.Height;

            GL.BindBuffer(BufferTarget.ArrayBuffer, normalBufferID);

            GL.GetBufferParameter(BufferTarget.ArrayBuffer, BufferParameterName.BufferSize, out normalSize);

            // The buffer is only ever grown: a larger existing buffer is reused and only its first
            // pixelCount normals are written.
            if (normalSize < pixelCount * Vector3.SizeInBytes)
                GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(pixelCount * Vector3.SizeInBytes), IntPtr.Zero, BufferUsageHint.DynamicDraw);

            IntPtr gpuMemory = GL.MapBuffer(BufferTarget.ArrayBuffer, BufferAccess.WriteOnly);

            // Pinning the managed array keeps the pointer valid while the loop reads it.
            fixed (byte* rgbMemory = bitmap.Data)
            {
                Vector3* v3rgbMemory = (Vector3*)rgbMemory;
                Vector3* normMemory = (Vector3*)gpuMemory.ToPointer();

                for (int yRow = 0; yRow < bitmap.Height; yRow++)
                {
                    for (int xCol = 0; xCol < bitmap.Width; xCol++)
                    {
                        int current = yRow * bitmap.Width + xCol;
                        Vector3 PX0 = v3rgbMemory[current];

                        // A neighbour outside the image is set to zero, so it is treated exactly
                        // like a zero point and its faces are skipped below.
                        Vector3 PX1 = yRow - 1 >= 0 ?
                            v3rgbMemory[current - bitmap.Width] : Vector3.Zero;

                        Vector3 PX2 = xCol - 1 >= 0 ?
                            v3rgbMemory[current - 1] : Vector3.Zero;

                        Vector3 PX3 = xCol + 1 < bitmap.Width ?
                            v3rgbMemory[current + 1] : Vector3.Zero;

                        Vector3 PX4 = yRow + 1 < bitmap.Height ?
                            v3rgbMemory[current + bitmap.Width] : Vector3.Zero;

                        Vector3 V01, V02, V03, V04;

                        Vector3.Subtract(ref PX1, ref PX0, out V01);
                        Vector3.Subtract(ref PX2, ref PX0, out V02);
                        Vector3.Subtract(ref PX3, ref PX0, out V03);
                        Vector3.Subtract(ref PX4, ref PX0, out V04);

                        Vector3 nX = Vector3.Zero;
                        int wX = 0;

                        // Each quadrant adds a normal only when both of its neighbours are
                        // non-zero, and the cross-product order rotates so that all four point the
                        // same way. Corner pixel (0,0) has only its right and down neighbours, so
                        // only the down-right face counts and wX is 1.
                        if (PX1 != Vector3.Zero && PX2 != Vector3.Zero)
                        {
                            Vector3 vCross;
                            Vector3.Cross(ref V01, ref V02, out vCross);
                            vCross.NormalizeFast();
                            Vector3.Add(ref nX, ref vCross, out nX);
                            wX++;
                        }

                        if (PX1 != Vector3.Zero && PX3 != Vector3.Zero)
                        {
                            Vector3 vCross;
                            Vector3.Cross(ref V03, ref V01, out vCross);
                            vCross.NormalizeFast();
                            Vector3.Add(ref nX, ref vCross, out nX);
                            wX++;
                        }

                        if (PX4 != Vector3.Zero && PX3 != Vector3.Zero)
                        {
                            Vector3 vCross;
                            Vector3.Cross(ref V04, ref V03, out vCross);
                            vCross.NormalizeFast();
                            Vector3.Add(ref nX, ref vCross, out nX);
                            wX++;
                        }

                        if (PX4 != Vector3.Zero && PX2 != Vector3.Zero)
                        {
                            Vector3 vCross;
                            Vector3.Cross(ref V02, ref V04, out vCross);
                            vCross.NormalizeFast();
                            Vector3.Add(ref nX, ref vCross, out nX);
                            wX++;
                        }

                        // When no face is valid wX is 0 and the normal stays zero.
                        if (wX > 0)
                        {
                            // Dividing by wX does not change the direction; the second
                            // normalisation gives the average unit length.
                            Vector3.Divide(ref nX, wX, out nX);
                            nX.NormalizeFast();
                        }

                        normMemory[yRow * bitmap.Width + xCol] = nX;
                    }
                }
            }

            // The mapping must be released before the GPU can use the buffer.
            GL.UnmapBuffer(BufferTarget.ArrayBuffer);
        }
    
        /// <summary>
        /// Builds indices for a row-major grid of width by height vertices, as written by
        /// UpdateBaseMeshVertexBuffer, and returns their count.
        /// </summary>
        public static unsafe void UpdateBaseMeshIndexBuffer(int width, int height, int indexBufferID, out int numIndices)
        {
            int numBytes = 0;

            GL.BindBuffer(BufferTarget.ElementArrayBuffer, indexBufferID);

            GL.GetBufferParameter(BufferTarget.ElementArrayBuffer, BufferParameterName.BufferSize, out numBytes);

            // Two triangles of three indices per cell: width 4 and height 3 give 6 * 3 * 2 = 36
            // indices, and width or height 1 gives 0.
            numIndices = 6 * (width-1) * (height-1);

            // An exact size match is the only test for whether the contents are current; in that
            // case nothing is rewritten and the buffer is just unbound.
            if (numBytes == numIndices * 4) // size of uint32
                // No resizing needed...
                GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);
            else
            {
                // A smaller buffer is reallocated; a larger one keeps its storage and only the
                // first numIndices entries are overwritten.
                if (numBytes < numIndices * 4) // size of uint32
                    GL.BufferData(BufferTarget.ElementArrayBuffer, (IntPtr)(numIndices * 4), IntPtr.Zero, BufferUsageHint.StaticDraw);

                IntPtr gpuMemory = GL.MapBuffer(BufferTarget.ElementArrayBuffer, BufferAccess.WriteOnly);

                        uint* indexMemory = (uint*)gpuMemory.ToPointer();

                        int baseIdx = 0;
                        for (int row = 0; row < (height - 1); row++)
                        {
                            for (int col = 0; col < (width - 1); col++)
                            {
                                // The corners are top-left, top-right, bottom-left and
                                // bottom-right. With width 4, cell (0,0) gives i0 0, i1 1, i2 4
                                // and i3 5, which produce the triangles (0,1,5) and (0,5,4).
                                uint i0 = (uint)(row * width + col);
                                uint i1 = (uint)(row * width + (col + 1));
                                uint i2 = (uint)((row + 1) * width + col);
                                uint i3 = (uint)((row + 1) * width + (col + 1));

                                indexMemory[baseIdx++] = i0;
                                indexMemory[baseIdx++] = i1;
                                indexMemory[baseIdx++] = i3;

                                indexMemory[baseIdx++] = i0;
                                indexMemory[baseIdx++] = i3;
                                indexMemory[baseIdx++] = i2;
                            }
                        }
                GL.UnmapBuffer(BufferTarget.ElementArrayBuffer);
                GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);
            }
        }

       /// <summary>
       /// Writes one vertex at integer position (col, row, 0) per grid point, so the vertex index
       /// equals row * width + col, the layout the index buffer assumes. It uses the same rule of
       /// skipping on an exact size match and growing only when too small.
       /// </summary>
       public static unsafe void UpdateBaseMeshVertexBuffer(int width, int height, int vertexBufferID, out int numVertices)
        {
            int numBytes = 0;

            GL.BindBuffer(BufferTarget.ArrayBuffer, vertexBufferID);

            GL.GetBufferParameter(BufferTarget.ArrayBuffer, BufferParameterName.BufferSize, out numBytes);

            numVertices = width * height;
                
            // The size is compared in bytes, at 12 bytes per Vector3, so 640 by 480 needs 3686400
            // bytes.
            if (numBytes == numVertices * Vector3.SizeInBytes)
                // No resizing needed...
                GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            else
            {
                if(numBytes < numVertices * Vector3.SizeInBytes)
                    GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(numVertices * Vector3.SizeInBytes), IntPtr.Zero, BufferUsageHint.StaticDraw);

                IntPtr gpuMemory = GL.MapBuffer(BufferTarget.ArrayBuffer, BufferAccess.WriteOnly);

                    Vector3* vtxMemory = (Vector3*)gpuMemory.ToPointer();

                    int baseIdx = 0;
                    for (int row = 0; row < height; row++)
                    {
                        for (int col = 0; col < width; col++)
                        {
                            vtxMemory[baseIdx++] = new Vector3(col, row, 0);
                        }
                    }

                GL.UnmapBuffer(BufferTarget.ArrayBuffer);
                // Both branches leave the array buffer unbound on return.
                GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            }
        }
    }
}
