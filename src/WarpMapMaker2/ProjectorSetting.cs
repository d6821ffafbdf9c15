/*
 * Describes a projector's pixel resolution, lens offset and horizontal field of view. It maps
 * between 3D points, normalized 2D image-plane points (x and y divided by depth) and GDI pixel
 * coordinates. The pixel scale and offset are cached in the PJ fields, and every setter that
 * affects them calls RecalcCache so the conversions stay in step. It also derives UI and GeoSemi
 * mesh grid sizes from the resolution.
 */
using System;

namespace WarpMapMaker2
{
	[Serializable()]
	public sealed class ProjectorSetting : ManipulatorBase
	{
		private const int NUM_OF_HORIZONTAL_MESH_UI = 17;
		private const int NUM_OF_HORIZONTAL_MESH_GEOSEMI = 65;

		private int horizontalResolution;
		private int verticalResolution;

		private double horizontalOffset;
		private double verticalOffset;
		
		private double horizontalFieldOfViewInDegree;
		/// <summary>
		/// Stores tan of half the horizontal angle, not the angle; 90 degrees gives 1.0, the
		/// normalized 2D half-width of the image.
		/// </summary>
		private double horizontalFieldOfView;

		private int lensType;
		private int geometricType;
		private bool blendMapEditMode;
		private int projectorModelType;
		private int warpmapVersion;

		private double PJPer2DX;
		private double PJOffsetX;
		private double PJPer2DY;
		private double PJOffsetY;
		private string blendMapStrings;

		public ProjectorSetting()
		{
			
		}

		public ProjectorSetting(int horizontalResolution, int verticalResolution, double horizontalOffset, double verticalOffset,  double horizontalFieldViewInDegree, int lensType, int geometricType,bool blendMapEditMode, int projectorModelType, int warpmapVersion,string blendMapStrings)
		{
			this.horizontalResolution         = horizontalResolution;
			this.verticalResolution           = verticalResolution;
			this.horizontalOffset             = horizontalOffset;
			this.verticalOffset               = verticalOffset;
			this.horizontalFieldOfViewInDegree= horizontalFieldViewInDegree;
			this.horizontalFieldOfView        = Math.Tan(Common.DegreeToRadian(horizontalFieldOfViewInDegree / 2.0));
			this.lensType                     = lensType;
			this.geometricType                = geometricType;
			this.blendMapEditMode             = blendMapEditMode;
			this.projectorModelType           = projectorModelType;
			this.warpmapVersion               = warpmapVersion;
			this.blendMapStrings              = blendMapStrings;

			RecalcCache();
		}

		private void RecalcCache()
		{
			// Pixels per normalized 2D unit and the pixel position of 2D zero. For 1920 wide at 90
			// degrees: 1920/2 / 1.0 = 960 and, with zero offset, PJOffsetX = 960. The division by
			// 2 is integer, so odd widths lose half a pixel.
			PJPer2DX = horizontalResolution/2/horizontalFieldOfView;
			PJOffsetX = horizontalResolution/2 - (PJPer2DX* horizontalOffset);

			// The Y scale also uses the horizontal resolution so both axes share one scale, and it
			// is negative because pixel Y grows downward; 1080 tall with zero offset centres Y at
			// 540.
			PJPer2DY = -horizontalResolution/2 / horizontalFieldOfView;
			PJOffsetY = verticalResolution / 2 - (PJPer2DY * verticalOffset);
		}

		public int HorizontalResolution
		{
			get { return horizontalResolution; }
			set { horizontalResolution = value;	RecalcCache();}
		}

		public int VerticalResolution
		{
			get { return verticalResolution; }
			set { verticalResolution = value; RecalcCache(); }
		}

		public double HorizontalOffset
		{
			get { return horizontalOffset; }
			set { horizontalOffset = value; RecalcCache();}
		}

		public double VerticalOffset
		{
			get { return verticalOffset; }
			set { verticalOffset = value; RecalcCache();}
		}
		public double HorizontalFieldOfViewInDegree
		{
			get { return horizontalFieldOfViewInDegree; }
			set {horizontalFieldOfViewInDegree = value; horizontalFieldOfView = Math.Tan(Common.DegreeToRadian(horizontalFieldOfViewInDegree / 2.0));RecalcCache(); }
		}

		public double HorizontalFieldOfView
		{
			get { return horizontalFieldOfView; }
		}

		public int NumOfHorizontalMeshUI
		{
			get
			{
				return NUM_OF_HORIZONTAL_MESH_UI;
			}
		}

		public int LensType
		{
			get { return lensType; }
			set { lensType = value; }
		}

		public int GeometricType
		{
			get { return geometricType; }
			set { geometricType = value; }
		}

		public bool BlendMapEditMode
		{
			get { return blendMapEditMode; }
			set { blendMapEditMode = value; }
		}

		public int ProjectorModelType
		{
			get { return projectorModelType; }
			set { projectorModelType = value; }
		}

		public int WarpMapVersion
		{
			get { return warpmapVersion; }
			set { warpmapVersion = value; }
		}

		public string BlendMapStrings
		{
			get { return blendMapStrings; }
			set { blendMapStrings = value; }
		}

		public int NumOfVerticalMeshUI
		{
			get
			{
				// One more than 16 times the aspect ratio in integer math, then forced odd:
				// 1920x1080 gives 9 + 1 = 10, returned as 11. A zero horizontal resolution throws.
				int ret =  16 * verticalResolution / horizontalResolution + 1;
				if (ret % 2 != 0)
				{
					return ret;
				}else
				{
					return ret + 1;
				}
				
			}
		}

		public int NumOfHorizontalMeshGeoSemi
		{
			get
			{
				return NUM_OF_HORIZONTAL_MESH_GEOSEMI;
			}
		}

		public int NumOfVerticalMeshGeoSemi
		{
			get
			{
				// Same idea with 64 columns and no odd adjustment: 1920x1080 gives 36 + 1 = 37.
				int ret = 64 * verticalResolution / horizontalResolution + 1;
				return ret;

			}
		}

		public override void ConvertPoint3DTo2D(ref Point3D point3DRef, ref Point2D point2DRef)
		{
			// Divides by depth and negates; a point counts as in view only when Z is negative.
			double tmp = 1.0 / point3DRef.Z;
			point2DRef.X = -point3DRef.X * tmp;
			point2DRef.Y = -point3DRef.Y * tmp;
			point2DRef.IsInView = point3DRef.Z < 0.0;
		}

		public override void ConvertPoint3DToGDI(ref Point3D point3DRef, ref PointGDI pointGDIRef)
		{
			// Same projection as ConvertPoint3DTo2D followed by the cached pixel mapping; no
			// in-view flag is produced here.
			double tmp = 1.0 / point3DRef.Z;

			pointGDIRef.X = -point3DRef.X * tmp * PJPer2DX + PJOffsetX;
			pointGDIRef.Y = -point3DRef.Y * tmp * PJPer2DY + PJOffsetY;
		}

		public Point2D ConvertPointGDITo2D(PointGDI pointPJ)
		{
			
				// Inverse of ConvertPoint2DToGDI, used to turn pixel corners back into 2D.
				return new Point2D((pointPJ.X - PJOffsetX) / PJPer2DX, ((pointPJ.Y - PJOffsetY) / PJPer2DY));
			
		}

		

		public override void ConvertPoint2DToGDI(ref Point2D point2DRef, ref PointGDI pointGDIRef)
		{
			pointGDIRef.X = point2DRef.X * PJPer2DX + PJOffsetX;
			pointGDIRef.Y = point2DRef.Y * PJPer2DY + PJOffsetY;
		}

		public override PointGDI ConvertPoint2DToGDI(Point2D point2D)
		{
			return new PointGDI(point2D.X * PJPer2DX + PJOffsetX, point2D.Y * PJPer2DY + PJOffsetY); ;
		}
		public override void ConvertMesh2DToGDI(ref Mesh2D mesh2DRef, ref MeshGDI meshGDIRef)
		{
			// Locals copy the ref parameters because C# anonymous methods cannot capture ref
			// parameters. Each iteration writes only its own index, and meshGDI.Mesh must be at
			// least NumOfMesh long.
			Mesh2D mesh2D = mesh2DRef;
			MeshGDI meshGDI = meshGDIRef;
			int numOfMesh = mesh2DRef.NumOfMesh;

			System.Threading.Tasks.Parallel.For(0, numOfMesh, delegate(int index){
				Point2D point = mesh2D.Mesh[index];
				meshGDI.Mesh[index] = new  PointGDI(point.X * PJPer2DX + PJOffsetX, point.Y * PJPer2DY + PJOffsetY);
			});

		}
	}
}
