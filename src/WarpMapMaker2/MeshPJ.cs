/*
 * Stores a mesh of WPF points for XML serialization for other software as one flat row-major
 * array, together with the grid size and a pixel resolution. The indexer and both index conversion
 * methods share one mapping, flat index = vertical × NumOfHorizontalMesh + horizontal, so a flat
 * vertex index and a (horizontal, vertical) pair name the same point.
 */
using System;
using System.Windows;
using System.Xml.Serialization;

namespace WarpMapMaker2
{
    /// <summary>
    /// 他のPCソフトでメッシュデータのシリアライズ
    /// </summary>
    public class MeshPJ
    {
        public Int32 NumOfHorizontalMesh;
        public Int32 NumOfVerticalMesh;
        public Point[] Mesh;
        public Int32 HorizontalResolution;
        public Int32 VerticalResolution;
        /// <summary>
        /// Left out of the XML output and never allocated by the constructor, so it stays null
        /// until assigned.
        /// </summary>
        [XmlIgnore]
        public MeshValidity[] Validity;

        public MeshPJ(int numOfHorizontalMesh, int numOfVerticalMesh, int horizontalResolution, int verticalResolution)
        {
            NumOfHorizontalMesh = numOfHorizontalMesh;
            NumOfVerticalMesh = numOfVerticalMesh;
            Mesh = new System.Windows.Point[numOfVerticalMesh * numOfHorizontalMesh];
            HorizontalResolution = horizontalResolution;
            VerticalResolution = verticalResolution;
        }

        /// <summary>
        /// Example: with 17 columns, [3, 2] reads and writes Mesh[2 * 17 + 3] = Mesh[37].
        /// </summary>
        public Point this[int horizontalIndex, int verticalIndex]
        {
            get
            {
                return this.Mesh[verticalIndex * NumOfHorizontalMesh + horizontalIndex];       
            }
            set
            {
                this.Mesh[verticalIndex * NumOfHorizontalMesh + horizontalIndex] = value;
            }
        }

        public int NumOfMesh
        {
            get
            {
                return NumOfVerticalMesh * NumOfHorizontalMesh;
            }
        }

        /// <summary>
        /// Reverses the indexer mapping: with 17 columns, vertex 37 is in column 37 % 17 = 3.
        /// </summary>
        public int ConvertVertexIndexToHorzIndex(int index)
        {
            return index % NumOfHorizontalMesh;
        }

        /// <summary>
        /// With 17 columns, vertex 37 is in row 37 / 17 = 2.
        /// </summary>
        public int ConvertVertexIndexToVertIndex(int index)
        {
            return index / NumOfHorizontalMesh;
        }
    }
}
