/*
 * Holds a grid of GDI pixel points whose length is the NumOfMesh derived from the horizontal and
 * vertical counts kept in MeshBase.
 */
using System;
using System.Collections.Generic;

namespace WarpMapMaker2
{
	[Serializable()]
	public sealed class  MeshGDI : MeshBase
	{
		private PointGDI[] mesh;

		public MeshGDI()
		{

		}

		public MeshGDI(int numOfHorizontalMesh, int numOfVerticalMesh) : base(numOfHorizontalMesh, numOfVerticalMesh)
		{
			mesh = new PointGDI[NumOfMesh];
		}

		/// <summary>
		/// Copies the base grid settings first, then every point into the destination's array,
		/// reallocating that array only when the lengths differ.
		/// </summary>
		public void CopyTo(ref MeshGDI meshDestinationRef)
		{
			MeshBase meshBase = meshDestinationRef;
			base.CopyTo(ref meshBase);
			if (meshDestinationRef.mesh.Length != mesh.Length)
			{
				meshDestinationRef.mesh = new PointGDI[mesh.Length];
			}
			Array.Copy(mesh, meshDestinationRef.mesh, mesh.Length);
		}

		public PointGDI[] Mesh
		{
			get { return mesh; }
			set { mesh = value; }
		}

		public override int NumOfHorizontalMesh
		{
			get 
			{
				return numOfHorizontalMesh;
			}
			// Changing either count replaces the point array with an empty one of the new size,
			// discarding all existing points, before the base recalculates positions.
			set
			{
				numOfHorizontalMesh = value;
				mesh = new PointGDI[NumOfMesh];
				RecalcMeshPositionsAndProgresses();
				
			}
		}

		public override int NumOfVerticalMesh
		{
			get 
			{
				return numOfVerticalMesh;
			}
			set
			{
				numOfVerticalMesh = value;
				mesh = new PointGDI[NumOfMesh];
				RecalcMeshPositionsAndProgresses();
			}
		}


	}
}
