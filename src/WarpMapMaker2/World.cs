/*
 * Owns the projector settings, the viewport and camera settings sized from its resolution, and the
 * screen array with a spare clone of each screen. Every edit (hard points, move, rotate) is tried
 * on the spare: the live screen is copied in, changed, its 3D mesh recalculated and tested, and
 * copied back only on success. A rejected edit therefore leaves the live screens unchanged. The
 * spares are not serialized, so NormalizeAfterDeSerialize must run after loading and before any
 * edit.
 */
using System;
using System.Collections.Generic;

namespace WarpMapMaker2
{
	[Serializable()]
	public class World
	{
		private const int NUM_OF_SCREEN = 1;
		private const double INITIAL_SCREEN_SIZE = 0.875;

		public int  VERSION_MAJOR;
		public int  VERSION_MINOR = 99;
		public int  VERSION_DATE = 20130617;
		public int  VERSION_LOCALE;

	
		private ProjectorSetting projector;
		private ViewportSetting viewport;
		private ExternalCameraSetting viewportSub;
		private ExternalCameraSetting viewportChangeAngleDialog;


		/// <summary>
		/// One flat screen at construction (NUM_OF_SCREEN is 1); screensSpare has the same length
		/// and serves as the scratch copy for trial edits.
		/// </summary>
		private Screen[] screens;
		[NonSerialized]
		private Screen[] screensSpare;

		private ViewMode viewMode;
		private double teleFactorForSmall;

		private EditMode editMode;
		private LimitterMode limitterMode;

		public World()
		{

		}

		/// <summary>
		/// Viewport and both external camera settings are sized from the projector's resolution at
		/// the time of construction.
		/// </summary>
		public World(ProjectorSetting projector)
		{
	
			this.projector = projector;
			viewMode = ViewMode.FillWindow;
			teleFactorForSmall = 1.5;
			viewport = new ViewportSetting(projector.HorizontalResolution, projector.VerticalResolution, projector,NUM_OF_SCREEN);
			viewportSub = new ExternalCameraSetting(projector.HorizontalResolution, projector.VerticalResolution);
			viewportChangeAngleDialog = new ExternalCameraSetting(projector.HorizontalResolution, projector.VerticalResolution);
			screens = new Screen[NUM_OF_SCREEN];
			screensSpare = new Screen[NUM_OF_SCREEN];
			for (int index = 0; index < screens.Length; index++)
			{
				screens[index] = new FlatScreen(projector);
				screensSpare[index] = screens[index].MakeClone();
			}
		}

		public void NormalizeAfterDeSerialize(int geometricType,bool blendMapEditMode)
		{
			// Re-links the viewport to the restored projector and rebuilds both camera settings
			// from its resolution. Because screensSpare is NonSerialized, fresh spares are cloned
			// from each screen after it is normalized.
			Viewport.Projector = projector;
			ViewportSub = new ExternalCameraSetting(projector.HorizontalResolution, projector.VerticalResolution);
			ViewportChangeAngleDialog = new ExternalCameraSetting(projector.HorizontalResolution, projector.VerticalResolution);
			screensSpare = new Screen[NUM_OF_SCREEN];
			for (int index = 0; index < Screens.Length; index++)
			{
				Screens[index].NormalizeAfterDeSerialize(projector,limitterMode,geometricType,blendMapEditMode);
				screensSpare[index] = screens[index].MakeClone();
			}
		}

		public ProjectorSetting Projector
		{
			get { return projector; }
			set { projector = value; }
		}

		public ViewportSetting Viewport
		{
			get { return viewport; }
			set { viewport = value; }
		}

		public double TeleFactorForSmall
		{
			get { return teleFactorForSmall; }
			set
			{
				// Only Small view uses this factor; FillWindow and ProjectorSim keep the viewport
				// at 1, so setting it in another mode just stores it for later.
				teleFactorForSmall = value;
				switch (viewMode)
				{
					case ViewMode.FillWindow:
						viewport.TeleFactor = 1;
						break;
					case ViewMode.Small:
						viewport.TeleFactor = teleFactorForSmall;
						break;
					case ViewMode.ProjectorSim:
						viewport.TeleFactor = 1;
						break;
				}
			}
		}

		public Screen[] Screens
		{
			get { return screens; }
			set { screens = value; }
		}

		[System.Xml.Serialization.XmlIgnore()]
		public Screen[] ScreensSpare
		{
			get { return screensSpare; }
			set { screensSpare = value; }
		}


		
		

		public ViewMode ViewMode
		{
			get { return viewMode; }
			set
			{
				viewMode = value;
				// Reapplies the tele factor for the new mode, using the stored teleFactorForSmall
				// for Small and 1 for the other listed modes.
				switch (viewMode)
				{
					case ViewMode.FillWindow:
						viewport.TeleFactor = 1;
						break;
					case ViewMode.Small:
						viewport.TeleFactor = teleFactorForSmall;
						break;
					case ViewMode.ProjectorSim:
						viewport.TeleFactor = 1;
						break;
				}
			}
		}
		
		public EditMode EditMode
		{
			get { return editMode;}
			set { editMode = value;}
		}

		public LimitterMode LimitterMode
		{
			get { return limitterMode;}
			set { limitterMode = value;}
		}

		[System.Xml.Serialization.XmlIgnore()]
		public ExternalCameraSetting ViewportSub
		{
			get { return viewportSub; }
			set { viewportSub = value; }
		}
		[System.Xml.Serialization.XmlIgnore()]
		public ExternalCameraSetting ViewportChangeAngleDialog
		{
			get { return viewportChangeAngleDialog; }
			set { viewportChangeAngleDialog = value; }
		}

		public void SetInitialScreenSize(ref Screen screen)
		{
			// Centres a rectangle covering INITIAL_SCREEN_SIZE of each pixel dimension: 1920x1080
			// at 0.875 gives x 120 to 1800 and y 67.5 to 1012.5. The corners go to 2D in the order
			// top-left, top-right, bottom-left, bottom-right and are estimated as a 3D quad that
			// sets the screen's position and edges.
			double leftUpScreenWidth = projector.HorizontalResolution * (1.0 - INITIAL_SCREEN_SIZE) / 2.0;
			double rightDownScreenWidth = projector.HorizontalResolution * (1.0 + INITIAL_SCREEN_SIZE) / 2.0;

			double leftUpScreenHeight = projector.VerticalResolution * (1.0 - INITIAL_SCREEN_SIZE) / 2.0;
			double rightDownScreenHeight = projector.VerticalResolution * (1.0 + INITIAL_SCREEN_SIZE) / 2.0;

			
				Point2D a0 = projector.ConvertPointGDITo2D(new PointGDI(leftUpScreenWidth, leftUpScreenHeight));
				Point2D b0 = projector.ConvertPointGDITo2D(new PointGDI(rightDownScreenWidth, leftUpScreenHeight));
				Point2D c0 = projector.ConvertPointGDITo2D(new PointGDI(leftUpScreenWidth, rightDownScreenHeight));
				Point2D d0 = projector.ConvertPointGDITo2D(new PointGDI(rightDownScreenWidth, rightDownScreenHeight));
				Tetragon2D la = new Tetragon2D(a0, b0, c0, d0);
				Tetragon3D lb = la.EstimateTetragon3D();
				screen.TopLeftVertex3D = lb.TopLeft3D;
				screen.HorzEdge3D = lb.HorzEdge3D;
				screen.VertEdge3D = lb.VertEdge3D;
			
		}

		public void SetInitialScreenSize(ref Screen screen,double initial_screen_size)
		{
			// Same as the overload above with a caller-chosen fraction; 1.0 makes the rectangle
			// the full frame.
			double leftUpScreenWidth = projector.HorizontalResolution * (1.0 - initial_screen_size) / 2.0;
			double rightDownScreenWidth = projector.HorizontalResolution * (1.0 + initial_screen_size) / 2.0;

			double leftUpScreenHeight = projector.VerticalResolution * (1.0 - initial_screen_size) / 2.0;
			double rightDownScreenHeight = projector.VerticalResolution * (1.0 + initial_screen_size) / 2.0;


			Point2D a0 = projector.ConvertPointGDITo2D(new PointGDI(leftUpScreenWidth, leftUpScreenHeight));
			Point2D b0 = projector.ConvertPointGDITo2D(new PointGDI(rightDownScreenWidth, leftUpScreenHeight));
			Point2D c0 = projector.ConvertPointGDITo2D(new PointGDI(leftUpScreenWidth, rightDownScreenHeight));
			Point2D d0 = projector.ConvertPointGDITo2D(new PointGDI(rightDownScreenWidth, rightDownScreenHeight));
			Tetragon2D la = new Tetragon2D(a0, b0, c0, d0);
			Tetragon3D lb = la.EstimateTetragon3D();
			screen.TopLeftVertex3D = lb.TopLeft3D;
			screen.HorzEdge3D = lb.HorzEdge3D;
			screen.VertEdge3D = lb.VertEdge3D;

		}

		public bool SetDesiredHardPoint2DToScreen(int screenIndex,int vertexIndex,Point2D hardPoint2D ,EditMode hardPointMode,ManipulatorBase manupulator, ProjectorSetting projector,LimitterMode limitterMode,int geometricType,bool blendMapEditMode)
		{
			// A rejected edit leaves the spare holding that state, but the next edit starts by
			// copying the live screen over it. The projector and limitterMode arguments are used
			// here rather than the world's fields.
			screens[screenIndex].CopyTo(screensSpare[screenIndex]);
			screensSpare[screenIndex].DesiredHardPoints2DSet(vertexIndex, hardPoint2D, hardPointMode, manupulator, projector,limitterMode);
			screensSpare[screenIndex].CalculateResultMesh3D();
			bool implementable = screensSpare[screenIndex].TestImplementable(projector,limitterMode,geometricType,blendMapEditMode).bImprementableByIdealScaler;
			if(implementable)
			{
				screensSpare[screenIndex].CopyTo(screens[screenIndex]);
			}
			return implementable;

		}

		public bool SetDesiredHardPoints2DToScreen(int main_screenIndex, int main_vertexIndex, Point2D main_hardPoint2D,int[] subScreenIndexes ,int[] subVertexIndexes ,Point2D[] subHardPoint2D, EditMode hardPointMode, ManipulatorBase manupulator, ProjectorSetting projector, LimitterMode limitterMode, int geometricType ,bool blendMapEditMode)
		{
			// Only the main screen is copied into its spare. Sub points are applied first, to the
			// spares named by subScreenIndexes, which run parallel to subVertexIndexes and
			// subHardPoint2D.
			screens[main_screenIndex].CopyTo(screensSpare[main_screenIndex]);
			for (int index = 0; index < subHardPoint2D.Length; index++)
			{
				screensSpare[subScreenIndexes[index]].DesiredHardPoints2DSet(subVertexIndexes[index], subHardPoint2D[index], hardPointMode, manupulator, projector, limitterMode);
			}
			screensSpare[main_screenIndex].DesiredHardPoints2DSet(main_vertexIndex, main_hardPoint2D, hardPointMode, manupulator, projector, limitterMode);
			screensSpare[main_screenIndex].CalculateResultMesh3D();
			bool implementable = true;
			// The test is skipped, and the edit always accepted, when the projector argument is in
			// blend map edit mode; the blendMapEditMode parameter only reaches the test.
			if (!projector.BlendMapEditMode)
			{
				implementable = screensSpare[main_screenIndex].TestImplementable(projector, limitterMode, geometricType, blendMapEditMode).bImprementableByIdealScaler;
			}
			if (implementable)
			{
				// Only the main screen's spare is copied back.
				screensSpare[main_screenIndex].CopyTo(screens[main_screenIndex]);
			}
			return implementable;

		}

		public bool MoveScreen(int screenIndex ,double dx ,double dy ,double dz,int geometricType ,bool blendMapEditMode)
		{
			// Same trial-and-commit pattern, using the world's own projector and limitterMode.
			screens[screenIndex].CopyTo(screensSpare[screenIndex]);
			screensSpare[screenIndex].MoveScreen(projector, dx, dy, dz);
			screensSpare[screenIndex].CalculateResultMesh3D();
			bool implementable = screensSpare[screenIndex].TestImplementable(projector,limitterMode,geometricType,blendMapEditMode).bImprementableByIdealScaler;
			if(implementable)
			{
				screensSpare[screenIndex].CopyTo(screens[screenIndex]);
			}
			return implementable;

		}

		public bool RotateScreen(int screenIndex , double rx, double ry ,double rz,int geometricType,bool blendMapEditMode)
		{
			screens[screenIndex].CopyTo(screensSpare[screenIndex]);
			screensSpare[screenIndex].RotateScreen(rx , ry, rz);
			screensSpare[screenIndex].CalculateResultMesh3D();
			bool implementable = screensSpare[screenIndex].TestImplementable(projector,limitterMode,geometricType,blendMapEditMode).bImprementableByIdealScaler;
			if(implementable)
			{
				screensSpare[screenIndex].CopyTo(screens[screenIndex]);
			}
			return implementable;
		}

		public bool TestScalerImplementable()
		{
			bool allTrue = true;
			// Checks every screen without stopping at the first failure; returns true when all
			// pass, including when there are no screens.
			for (int screenIndex = 0; screenIndex < screens.Length; screenIndex++)
			{
				if (!screens[screenIndex].TestScalerImplementable(this))
				{
					allTrue = false;
				}
			}
			return allTrue;
		}

		
	}
}
