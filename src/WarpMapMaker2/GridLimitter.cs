/*
 * Checks a projector's warp mesh vertex by vertex and marks each vertex Ok, Error or Unknown in
 * the caller's MeshValidity. CheckPJGrid is the entry point: it resets every vertex to Ok and then
 * runs three checks in a fixed order. The first is a native grid check for geometry type 0. The
 * second is an edge-length and slant check driven by thresholds from CalcLimitterParams. The third
 * is a curvature check for small type 1 projectors. The native check overwrites every vertex it
 * covers, while the two later checks only ever add Error marks, so their order decides which
 * result survives.
 */
using System;
using System.Linq;
using System.Windows;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace WarpMapMaker2
{
    internal class GridLimitter
    {
        #region DllImport
        /// <summary>
        /// Native grid check with C calling convention. The X and Y matrices carry vertex
        /// coordinates, and the native side writes a per-vertex result code into the matrix passed
        /// as pS.
        /// </summary>
        [DllImport("eWARP4.dll", EntryPoint = "gridcheck_Type1",
                                CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int gridcheck_Type1(
                                [In] float* _params, int win, int hin, int wout, int hout,
                                [In] MATRIX2D* pX, [In] MATRIX2D* pY,
                                [Out] MATRIX2D* pU, [Out] MATRIX2D* pV, [Out] MATRIX2D* pS);
        #endregion

        /// <summary>
        /// Returns two fractions of the nominal cell size. minProgressInSameAxis is the smallest
        /// step, along an edge's own axis, that a neighbour must make. maxProgressInDiffrentAxis is
        /// the largest drift it may make across that axis. bNoLimitMode selects the wider table.
        /// </summary>
        public static LimitterParams CalcLimitterParams(
            int pjHorizontalResolution,
            int pjVerticalResolution,
             bool bNoLimitMode,
             int geometricType,
             bool blendMapEditMode)
        {

            LimitterParams limitterParams = default(LimitterParams);
            // These defaults are what callers get for any geometricType other than 0 to 3, in
            // either mode.
            limitterParams.minProgressInSameAxis = 0.75;
            limitterParams.maxProgressInDiffrentAxis = 0.12;

            // In blend-map edit mode the slant limit becomes infinite and the minimum step becomes
            // 0, so an edge fails only when its right or lower neighbour lies before the vertex.
            if (blendMapEditMode == true)
            {
                limitterParams.minProgressInSameAxis = 0;
                limitterParams.maxProgressInDiffrentAxis = double.MaxValue;
                return limitterParams;
            }


            // Within each branch the resolution tests run in sequence and each match overwrites
            // the previous one, so the last matching test wins.
            if (bNoLimitMode == false)
            {
                if (geometricType == 0) //Standard
                {
                    limitterParams.minProgressInSameAxis = 0.75;
                    limitterParams.maxProgressInDiffrentAxis = 0.12;
                    #region 縦解像度が1080x以下か　その場合緩いチェック
                    // Worked case for 1920x1080: only the vertical test matches, giving 0.8 and
                    // 0.06. For 1280x800 the next test overwrites this with 0.75 and 0.20. At
                    // 3840x2160 none match and 0.75 and 0.12 remain.
                    if (pjVerticalResolution <= 1080)
                    {
                        limitterParams.minProgressInSameAxis = 0.8;
                        limitterParams.maxProgressInDiffrentAxis = 0.06;
                    }
                    if (pjHorizontalResolution <= 1280)
                    {
                        limitterParams.minProgressInSameAxis = 0.75;
                        limitterParams.maxProgressInDiffrentAxis = 0.20;
                    }
                    #endregion
                    #region 横解像度が1024以下か　その場合緩いチェック
                    // Any width of 1024 or less ends here regardless of height, with a lenient
                    // 0.28 step and a drift of up to a whole cell.
                    if (pjHorizontalResolution <= 1024)
                    {
                        limitterParams.minProgressInSameAxis = 0.28;
                        limitterParams.maxProgressInDiffrentAxis = 1;
                    }
                    #endregion
                }

                else if (geometricType == 1)//Clinde
                {
                    limitterParams.minProgressInSameAxis = 0.65;
                    limitterParams.maxProgressInDiffrentAxis = 0.82;

                    #region 縦解像度が1080以下か　その場合緩いチェック
                    if (pjVerticalResolution <= 1080)
                    {
                        limitterParams.minProgressInSameAxis = 0.65;
                        limitterParams.maxProgressInDiffrentAxis = 0.82;
                    }
                    #endregion
                    #region 横解像度が1280以下か　その場合緩いチェック
                    // Widths of 1280 or less drop the minimum step to 0.38 and allow drift of up
                    // to a full cell.
                    if (pjHorizontalResolution <= 1280)
                    {
                        limitterParams.minProgressInSameAxis = 0.38;
                        limitterParams.maxProgressInDiffrentAxis = 1;
                    }
                    #endregion

                    #region 横解像度が1024以下か　その場合緩いチェック
                    if (pjHorizontalResolution <= 1024)
                    {
                        limitterParams.minProgressInSameAxis = 0.38;
                        limitterParams.maxProgressInDiffrentAxis = 1;
                    }
                    #endregion
                }


                else if ((geometricType == 2 || geometricType == 3))//Advanced or Top Bottom
                {
                    // For types 2 and 3 any matching resolution test gives the same 0.50 and 0.95,
                    // so only the no-match case keeps 0.40 and 0.18.
                    limitterParams.minProgressInSameAxis = 0.40;
                    limitterParams.maxProgressInDiffrentAxis = 0.18;

                    #region 縦解像度が1080以下か　その場合緩いチェック
                    if (pjVerticalResolution <= 1080)
                    {
                        limitterParams.minProgressInSameAxis = 0.50;
                        limitterParams.maxProgressInDiffrentAxis = 0.95;
                    }
                    #endregion
                    #region 横解像度が1280以下か　その場合緩いチェック
                    if (pjHorizontalResolution <= 1280)
                    {
                        limitterParams.minProgressInSameAxis = 0.50;
                        limitterParams.maxProgressInDiffrentAxis = 0.95;
                    }
                    #endregion

                    #region 横解像度が1024以下か　その場合緩いチェック
                    if (pjHorizontalResolution <= 1024)
                    {
                        limitterParams.minProgressInSameAxis = 0.50;
                        limitterParams.maxProgressInDiffrentAxis = 0.95;
                    }
                    #endregion
                }

            }
            else
            {
                // The wider table: a drift of 2.64 lets a neighbour move more than two cell sizes
                // across the axis before it counts as an error.
                if (geometricType == 0) //Standard
                {
                    limitterParams.minProgressInSameAxis = 0.28;
                    limitterParams.maxProgressInDiffrentAxis = 2.64;

                    #region 縦解像度が1080x以下か　その場合緩いチェック
                    if (pjVerticalResolution <= 1080)
                    {
                        limitterParams.minProgressInSameAxis = 0.28;
                        limitterParams.maxProgressInDiffrentAxis = 2.64;
                    }
                    // For standard geometry at widths from 1025 to 1280 this gives 0.34 and 2.27.
                    // At 1024 or less the next test restores 0.28 and 2.64.
                    if (pjHorizontalResolution <= 1280)
                    {
                        limitterParams.minProgressInSameAxis = 0.34;
                        limitterParams.maxProgressInDiffrentAxis = 2.27;
                    }
                    #endregion
                    #region 横解像度が1024以下か　その場合緩いチェック
                    if (pjHorizontalResolution <= 1024)
                    {
                        limitterParams.minProgressInSameAxis = 0.28;
                        limitterParams.maxProgressInDiffrentAxis = 2.64;
                    }
                    #endregion
                }

                else if (geometricType == 1)//Clinde
                {
                    limitterParams.minProgressInSameAxis = 0.28;
                    limitterParams.maxProgressInDiffrentAxis = 2.64;

                    #region 縦解像度が1080以下か　その場合緩いチェック
                    if (pjVerticalResolution <= 1080)
                    {
                        limitterParams.minProgressInSameAxis = 0.28;
                        limitterParams.maxProgressInDiffrentAxis = 2.64;
                    }
                    #endregion
                    #region 横解像度が1280以下か　その場合緩いチェック
                    if (pjHorizontalResolution <= 1280)
                    {
                        limitterParams.minProgressInSameAxis = 0.24;
                        limitterParams.maxProgressInDiffrentAxis = 2.64;
                    }
                    #endregion

                    #region 横解像度が1024以下か　その場合緩いチェック
                    if (pjHorizontalResolution <= 1024)
                    {
                        limitterParams.minProgressInSameAxis = 0.24;
                        limitterParams.maxProgressInDiffrentAxis = 2.64;
                    }
                    #endregion
                }


                else if ((geometricType == 2 || geometricType == 3))//Advanced or Top Bottom
                {
                    // The drift limit here is 0.36, but any matching resolution test replaces it
                    // with 0.95.
                    limitterParams.minProgressInSameAxis = 0.40;
                    limitterParams.maxProgressInDiffrentAxis = 0.36;

                    #region 縦解像度が1080以下か　その場合緩いチェック
                    if (pjVerticalResolution <= 1080)
                    {
                        limitterParams.minProgressInSameAxis = 0.50;
                        limitterParams.maxProgressInDiffrentAxis = 0.95;
                    }
                    #endregion
                    #region 横解像度が1280以下か　その場合緩いチェック
                    if (pjHorizontalResolution <= 1280)
                    {
                        limitterParams.minProgressInSameAxis = 0.50;
                        limitterParams.maxProgressInDiffrentAxis = 0.95;
                    }
                    #endregion

                    #region 横解像度が1024以下か　その場合緩いチェック
                    if (pjHorizontalResolution <= 1024)
                    {
                        limitterParams.minProgressInSameAxis = 0.50;
                        limitterParams.maxProgressInDiffrentAxis = 0.95;
                    }
                    #endregion
                }
            }
            return limitterParams;
        }

        /// <summary>
        /// Type1計算DLLを使用した検査
        /// </summary>
        private static unsafe void CheckPJGridByGeoDLL(
            MeshGDI screenMeshPJ, ProjectorSetting projector,
            ref MeshValidity screenMeshValidityRef,
            LimitterMode limitterMode, int geometricType)
        {            
            // The native check runs only for geometry type 0. Its Draviria mode still runs, but a
            // result of 1 is downgraded to Ok below.
            if (limitterMode == LimitterMode.NoLimit)
                return;

            if(geometricType != 0)
                return;

            int width = screenMeshPJ.NumOfHorizontalMesh;
            int height = screenMeshPJ.NumOfVerticalMesh;


            // Two-element parameter block passed to the native check as its first argument.
            float* _params = stackalloc float[2];
            _params[0] = 7;
            _params[1] = 0;

            // Each matrix is stored as an array of width column pointers, each pointing to height
            // floats, so an element is addressed [h][v]. Memory comes from the stack and is
            // released when the method returns.
            float** my_list_of_pointers = stackalloc float*[width];
            float** my_list_of_pointersY = stackalloc float*[width];
            float** my_list_of_pointersU = stackalloc float*[width];

            for (int i = 0; i < width; ++i)
            {
                float* my_array = stackalloc float[height];
                float* my_arrayY = stackalloc float[height];
                float* my_arrayU = stackalloc float[height];


                my_list_of_pointers[i] = my_array;
                my_list_of_pointersY[i] = my_arrayY;
                my_list_of_pointersU[i] = my_arrayU;
            }
            // Scatters the flat vertex list into the column matrices using each vertex's grid
            // position. The result matrix is zeroed at the same time.
            for (int i = 0; i < screenMeshPJ.NumOfMesh; i++)
            {
                int h = screenMeshPJ.MeshPositions[i].H;
                int v = screenMeshPJ.MeshPositions[i].V;
                *(*(my_list_of_pointers + h) + v) = (float)screenMeshPJ.Mesh[i].X;
                *(*(my_list_of_pointersY + h) + v) = (float)screenMeshPJ.Mesh[i].Y;
                *(*(my_list_of_pointersU + h) + v) = 0;
            }

            MATRIX2D pX = default(MATRIX2D);
            MATRIX2D pY = default(MATRIX2D);
            MATRIX2D pU = default(MATRIX2D);
            pX.x = width;
            pX.y = height;
            pX.ppVals = my_list_of_pointers;

            pY.x = width;
            pY.y = height;
            pY.ppVals = my_list_of_pointersY;

            pU.x = width;
            pU.y = height;
            pU.ppVals = my_list_of_pointersU;



            // The input and output sizes are both the projector resolution. The pU and pV outputs
            // are passed as null, and the local pU matrix receives the per-vertex results through
            // the pS parameter.
            gridcheck_Type1(_params,
                            projector.HorizontalResolution, projector.VerticalResolution,
                            projector.HorizontalResolution, projector.VerticalResolution,
                            &pX, &pY, null, null, &pU);

            // Translates the native codes: 0 means Ok and any code other than 0 or 1 means
            // Unknown. Every vertex in the mesh is overwritten here, so the Ok reset made by
            // CheckPJGrid does not survive for type 0.
            for (int i = 0; i < screenMeshPJ.NumOfMesh; i++)
            {
                int h = screenMeshPJ.MeshPositions[i].H;
                int v = screenMeshPJ.MeshPositions[i].V;

                if (*(*(pU.ppVals + h) + v) == 0)
                {
                    screenMeshValidityRef.Mesh[i] = eMeshValidity.Ok;

                }
                else if (*(*(pU.ppVals + h) + v) == 1)
                {
                    if (limitterMode == LimitterMode.Draviria)
                        screenMeshValidityRef.Mesh[i] = eMeshValidity.Ok;
                    else
                        screenMeshValidityRef.Mesh[i] = eMeshValidity.Error;
                }
                else
                {
                    screenMeshValidityRef.Mesh[i] = eMeshValidity.Unknown;
                }

            }


        }


        /// <summary>
        ///  DRAVIRIA グリッド制限処理
        /// </summary>
        private static void CheckPJGridByDraviria(
            MeshGDI screenMeshPJ, ProjectorSetting projector,
            ref MeshValidity screenMeshValidityRef,
            LimitterMode limitterMode,
            int geometricType,
            bool blendMapEditMode)
        {
            if (limitterMode == LimitterMode.NoLimit)
                return;

            // The no-limit flag passed here is true in Draviria mode, so that mode gets the wider
            // thresholds from the else branch of CalcLimitterParams.
            var param =  CalcLimitterParams(
                                projector.HorizontalResolution, projector.VerticalResolution,
                                limitterMode == LimitterMode.Draviria,
                                geometricType,
                                blendMapEditMode
                                );
        
            int numOfHorizontalMesh = screenMeshPJ.NumOfHorizontalMesh;
            int numOfVerticalMesh = screenMeshPJ.NumOfVerticalMesh;


            // Both operands are int, so the quotient is truncated before it becomes double. For
            // example, 1366 / (11 - 1) gives 136, not 136.6.
            double cell_width = projector.HorizontalResolution / (numOfHorizontalMesh - 1);
            double cell_height = projector.VerticalResolution / (numOfVerticalMesh - 1);

            // Worked case: with a cell_width of 120 and parameters 0.8 and 0.06, a horizontal edge
            // must advance at least 96 px in X and drift at most 7.2 px in Y.
            double cell_width_min = cell_width * param.minProgressInSameAxis;
            double cell_slant_height_max = cell_width * param.maxProgressInDiffrentAxis;

            double cell_height_min = cell_height * param.minProgressInSameAxis;
            double cell_slant_width_max = cell_height * param.maxProgressInDiffrentAxis;

            #region 制限処理
            var screenMeshPositions = screenMeshPJ.MeshPositions;

            var meshPJ = screenMeshPJ.Mesh;
            var meshValidity = screenMeshValidityRef.Mesh;

            var length = screenMeshPJ.NumOfMesh;
            // Each iteration writes only its own validity slot and only reads the shared
            // coordinate arrays. An existing Error is never cleared, so marks from the native
            // check are kept.
            Parallel.For(0, length, new Action<int>(delegate (int vertexIndex)
            {
                var meshPosition = screenMeshPositions[vertexIndex];

                // The last column has no right neighbour, so its horizontal edge test is skipped.
                if (meshPosition.H < numOfHorizontalMesh - 1)
                {
                    int rightVertexIndex = screenMeshPJ.Right(vertexIndex);

                    double valueX = meshPJ[rightVertexIndex].X - meshPJ[vertexIndex].X;
                    double valueY = meshPJ[rightVertexIndex].Y - meshPJ[vertexIndex].Y;

                    // A right neighbour that lies 90 px to the right fails the 96 px minimum. A
                    // right neighbour with a Y offset of ±8 px fails the 7.2 px limit. Either way
                    // the left vertex of the edge is marked.
                    if ((valueX < cell_width_min) ||
                        (cell_slant_height_max < Math.Abs(valueY)))
                    {
                        meshValidity[vertexIndex] = eMeshValidity.Error;
                    }
                }

                // Same test on the vertical edge to the lower neighbour, skipped for the bottom
                // row. Here Y is the required advance and X is the drift.
                if (meshPosition.V < numOfVerticalMesh - 1)
                {
                    int lowerVertexIndex = screenMeshPJ.Lower(vertexIndex);

                    double valueY = meshPJ[lowerVertexIndex].Y - meshPJ[vertexIndex].Y;
                    double valueX = meshPJ[lowerVertexIndex].X - meshPJ[vertexIndex].X;

                    if ((valueY < cell_height_min) ||
                        (cell_slant_width_max < Math.Abs(valueX)))
                    {
                        meshValidity[vertexIndex] = eMeshValidity.Error;
                    }
                }
            }));
            #endregion
        }


        /// <summary>
        /// Curvature check for geometry type 1 on projectors no larger than 1280x800 in
        /// non-Draviria limited mode. An interior vertex is an Error when it lies more than 10 px
        /// from the midpoint of its left/right or upper/lower neighbours.
        /// </summary>
        static void CheckPJGridByDraviria2(
            MeshGDI screenMeshPJ, ProjectorSetting projector,
            ref MeshValidity screenMeshValidityRef,
            LimitterMode limitterMode,
            int geometricType,
            bool blendMapEditMode)
        {
            if (limitterMode == LimitterMode.Draviria)
                return;
            if (limitterMode == LimitterMode.NoLimit)
                return;
            if (geometricType != 1)
                return;
            if ((projector.HorizontalResolution > 1280) || (projector.VerticalResolution > 800))
            { 
                return;
            }


            var param = GridLimitter.CalcLimitterParams(
                                projector.HorizontalResolution, projector.VerticalResolution,
                                limitterMode == LimitterMode.Draviria,
                                geometricType,
                                blendMapEditMode
                                );

            int numOfHorizontalMesh = screenMeshPJ.NumOfHorizontalMesh;
            int numOfVerticalMesh = screenMeshPJ.NumOfVerticalMesh;


            double cell_width = projector.HorizontalResolution / (numOfHorizontalMesh - 1);
            double cell_height = projector.VerticalResolution / (numOfVerticalMesh - 1);

            #region 制限処理
            var screenMeshPositions = screenMeshPJ.MeshPositions;

            var meshPJ = screenMeshPJ.Mesh;
            var meshValidity = screenMeshValidityRef.Mesh;

            double max_diff = 0.0;
            var length = screenMeshPJ.NumOfMesh;
            Parallel.For(0, length, new Action<int>(delegate (int vertexIndex)
            {
                var meshPosition = screenMeshPositions[vertexIndex];
                double max_value = 0;
                // Only columns that have both a left and a right neighbour take the horizontal
                // test. Vertices in the first or last column still get the vertical test, and
                // corners get neither test and keep a max_value of 0.
                if ((0<meshPosition.H)&&(meshPosition.H < numOfHorizontalMesh - 1))
                {
                    int leftVertexIndex = screenMeshPJ.Left(vertexIndex);
                    int rightVertexIndex = screenMeshPJ.Right(vertexIndex);

                    double mid_x = (meshPJ[leftVertexIndex].X + meshPJ[rightVertexIndex].X) / 2.0;
                    double value_x = Math.Abs(meshPJ[vertexIndex].X - mid_x);

                    double mid_y = (meshPJ[leftVertexIndex].Y + meshPJ[rightVertexIndex].Y) / 2.0;
                    double value_y = Math.Abs(meshPJ[vertexIndex].Y - mid_y);

                    // Distance from the vertex to the midpoint of its two horizontal neighbours.
                    // With neighbours at (100,200) and (300,200) and the vertex at (200,215), the
                    // midpoint is (200,200) and the distance is 15.
                    max_value = Math.Max(max_value,Math.Sqrt(Math.Pow(value_x,2)+Math.Pow(value_y,2)));
                }
                // Same midpoint distance for the upper and lower neighbours; the larger of the two
                // distances is kept.
                if ((0 < meshPosition.V) && (meshPosition.V < numOfVerticalMesh - 1))
                {
                    int upperVertexIndex = screenMeshPJ.Upper(vertexIndex);
                    int lowerVertexIndex = screenMeshPJ.Lower(vertexIndex);

                    double mid_x = (meshPJ[upperVertexIndex].X + meshPJ[lowerVertexIndex].X) / 2.0;
                    double value_x = Math.Abs(meshPJ[vertexIndex].X - mid_x);

                    double mid_y = (meshPJ[upperVertexIndex].Y + meshPJ[lowerVertexIndex].Y) / 2.0;
                    double value_y = Math.Abs(meshPJ[vertexIndex].Y - mid_y);

                    max_value = Math.Max(max_value, Math.Sqrt(Math.Pow(value_x, 2) + Math.Pow(value_y, 2)));
                }


                if (max_value > max_diff)
                    max_diff = max_value;

                // The limit is a fixed 10 px, independent of the resolution and of the thresholds
                // from CalcLimitterParams. The 15 px case above would be marked Error.
                if (max_value > 10)
                    meshValidity[vertexIndex] = eMeshValidity.Error;

            }));
            #endregion
        }

        /// <summary>
        /// メッシュが制限値に達しているかを検査して警告格子リストを取得する
        /// </summary>
        public static void CheckPJGrid(
            MeshGDI screenMeshPJ, ProjectorSetting projector,
            ref MeshValidity screenMeshValidityRef,
            LimitterMode limitterMode,
            int geometricType,
            bool blendMapEditMode)
        {
            // Writes Ok into the caller's validity array so that the later checks, which mostly
            // only add Error marks, start from a clean state.
            eMeshValidity[] pointValidity = screenMeshValidityRef.Mesh;
            int length = screenMeshPJ.NumOfMesh;
            // OKで初期化する
            Parallel.For(0, length, new Action<int>(delegate (int vertexIndex)
            {
                pointValidity[vertexIndex] = eMeshValidity.Ok;
            }));

            // In NoLimit mode every vertex stays Ok. Each check also tests for this mode itself.
            if (limitterMode == LimitterMode.NoLimit)
                return;


            // The native check must run first: it overwrites every vertex for type 0, and the two
            // checks after it only add Error marks on top of its results.
            CheckPJGridByGeoDLL(screenMeshPJ, projector, ref screenMeshValidityRef, limitterMode, geometricType);

            CheckPJGridByDraviria(screenMeshPJ, projector, ref screenMeshValidityRef, limitterMode, geometricType, blendMapEditMode);

            CheckPJGridByDraviria2(screenMeshPJ, projector, ref screenMeshValidityRef, limitterMode, geometricType, blendMapEditMode);
        }
    }
}
