/*
 * Builds a preview warp map from the current world state and hands it to a background worker for
 * transfer to the selected projector. It also enables, disables and dims the menu items and
 * toolbar buttons according to the selected projector, the edit mode, the scaler test and the
 * model flags. UpdatePreview shares m_ftpRunningFlg, bIsPreviewUpdateReserved and pjTimer with the
 * transfer handlers. UpdateLabel_SelectProjector writes the projector label and then reruns four
 * of the menu refreshers. Disabled buttons are drawn at opacity 0.3 and enabled ones at 1.0.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using String = System.String;

using WarpMapMaker2;
using ProjectorCommon;

using System.IO;
using System.ComponentModel;

using System.Resources;
using ProjectorWarpingTool.Properties;

namespace ProjectorWarpingTool
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Samples the first screen's result mesh into a forward map, encodes it as a preview
        /// binary, writes it to previewmap.tmp in the temp directory and starts an asynchronous
        /// transfer of it.
        /// </summary>
        private void UpdatePreview()
        {
            // Only one transfer runs at a time; the flag is set after the worker starts and is
            // expected to be cleared by the completion handler, so calls made in between are
            // reserved for pjTimer to send once the transfer has ended.
            if (m_ftpRunningFlg)
            {
                //フォルダ閲覧中・転送中はスルー
                bIsPreviewUpdateReserved = true;
                return;
            }

            // For delta models nothing is sent when the scaler test fails, unless the command-line
            // override is set; the method returns before any control is touched, so the toolbar
            // stays enabled.
            if(m_pjModelInfo.m_bDeltaModelFlag)
            {
                if (!world.TestScalerImplementable() && !App.CmdLine_DisableSendLimit)
                {
                    return;
                }
            }


            // Nothing in this method re-enables the toolbar or the canvas scroll viewer once they
            // are disabled here.
            mainToolBar1.IsEnabled = false;

            if (m_pjModelInfo.m_bDeltaModelFlag)
            {
                scrollviewer_CanvasRendered.IsEnabled = false;
            }

            // GetTempPath ends with a separator and GetDirectoryName strips it, so the
            // "\\previewmap.tmp" appended below gives exactly one backslash, e.g. "C:\Temp\"
            // becomes "C:\Temp".
            string tempPath = System.IO.Path.GetDirectoryName(System.IO.Path.GetTempPath());
            if (world.Projector.BlendMapEditMode == false)
            {
                // The temporary file is created only outside blend-map edit mode.
                CreateTemporaryFile(4);
            }


            // Both branches below replace this empty array before it is saved.
            byte[] data = new byte[0];

            if (world.Projector.BlendMapEditMode)
            {
                MeshGDI meshforward = GeoSemi.MakeForwardMapPJ(world.Screens[0].ResultMesh3D,world);
                // Keeps every fourth grid point in each direction; for example a 65 x 41 mesh
                // becomes (64/4+1) x (40/4+1) = 17 x 11, the size of the validity grid built next.
                MeshGDI meshforward2 = new MeshGDI((meshforward.NumOfHorizontalMesh - 1) / 4 + 1, (meshforward.NumOfVerticalMesh - 1) / 4 + 1);

                MeshValidity validity = new MeshValidity(17, 11);

                for (int i = 0; i < meshforward2.NumOfVerticalMesh; i++)
                {
                    for (int j = 0; j < meshforward2.NumOfHorizontalMesh; j++)
                    {
                        // Row and column are both scaled by 4 into the row-major source array.
                        // Because the reduced size uses integer division, i*4 never exceeds the
                        // last source row and j*4 never exceeds the last source column.
                        PointGDI p = meshforward.Mesh[i * 4 * meshforward.NumOfHorizontalMesh + j * 4];
                        meshforward2.Mesh[i * meshforward2.NumOfHorizontalMesh + j] = new PointGDI(p.X, p.Y);
                    }
                }

                // In blend-map mode no hard points are passed to the encoder.
                PointGDI[] hPoints = null;
                data = GeoSemi.EncodeForwardMapToPreviewMapBIN(meshforward2, validity, hPoints, world);
            }
            else
            {
                MeshGDI meshforward = GeoSemi.MakeForwardMapPJ(world.Screens[0].ResultMesh3D, world);

                PointGDI[] hPoints = null;
                // Only FourPoint mode sends hard points. The first screen's 3D hard points are
                // read into an array sized by NumOfHardPointsGet and converted to GDI coordinates;
                // other modes pass null.
                if (world.EditMode == EditMode.FourPoint)
                {
                    Point3D[] hPoints3D
                       = new Point3D[world.Screens[0].NumOfHardPointsGet(world.EditMode)];
                    world.Screens[0].CurrentHardPoints3DGet(world.EditMode, ref hPoints3D);

                    hPoints = new PointGDI[hPoints3D.Length];
                    world.Projector.ConvertPoint3DsToGDIs(ref hPoints3D, ref hPoints);
                }


                // Unlike the blend branch, the full-resolution mesh and the screen's own validity
                // mesh are encoded.
                data = GeoSemi.EncodeForwardMapToPreviewMapBIN(meshforward, world.Screens[0].validityMesh, hPoints, world);
            }

            // The binary is fully written on the UI thread before the worker is created and
            // started.
            GeoSemi.SavePreviewMapBINToFile(data, tempPath + "\\previewmap.tmp");



            // A new worker replaces the field on each call. DoWork uses ftp_DoWork, and completion
            // goes to the preview-specific handler.
            m_backgroundWorker = new BackgroundWorker();
            m_backgroundWorker.WorkerReportsProgress = true;
            m_backgroundWorker.WorkerSupportsCancellation = true;
            m_backgroundWorker.DoWork += new DoWorkEventHandler(ftp_DoWork);
            m_backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ftp_RunWorkerCompleted_UpdatePreview);

            // In preview mode the polling timer is stopped for the duration of the transfer.
            if (bPreviewMode && pjTimer.IsEnabled)
            {
                pjTimer.Stop();
            }


            // The argument list is positional: a command tag, then the projector IP address, then
            // the geometric type as a string. The worker receives it as its DoWork argument.
            ArrayList arraylist = new ArrayList();

            arraylist.Add("WarpMap_Preview");
            arraylist.Add(m_pjModelInfo.getIPaddress());
            arraylist.Add((m_pjModelInfo.getGeometricType()).ToString());

            m_backgroundWorker.RunWorkerAsync(arraylist);

            // The completion event is raised through the UI thread's synchronization context, so
            // it cannot clear the flag before this line runs.
            m_ftpRunningFlg = true;
        }


        //内部フラッグの条件による、メニュー操作の有効と無効
        private void UpdateMenu_LoadWarpMap()
        {
            if (m_pjModelInfo.getIPaddress().Length == 0)
            {
                this.menuLoadWarpMap.IsEnabled = false;

                this.buttonLoadWarp1.IsEnabled = false;
                this.buttonLoadWarp1.Opacity = 0.3;

                this.buttonLoadWarp2.IsEnabled = false;
                this.buttonLoadWarp2.Opacity = 0.3;

                this.buttonLoadWarp3.IsEnabled = false;
                this.buttonLoadWarp3.Opacity = 0.3;

                this.buttonLoadBlend3.IsEnabled = false;
                this.buttonLoadBlend3.Opacity = 0.3;

                this.menuLoadBlendMap.IsEnabled = false;
            }
            else
            {
                this.menuLoadWarpMap.IsEnabled = true;

                this.buttonLoadWarp1.IsEnabled = true;
                this.buttonLoadWarp1.Opacity = 1.0;

                this.buttonLoadWarp2.IsEnabled = true;
                this.buttonLoadWarp2.Opacity = 1.0;

                this.buttonLoadWarp3.IsEnabled = true;
                this.buttonLoadWarp3.Opacity = 1.0;

                if (m_pjModelInfo.getD3Flag())
                {
                    this.menuLoadBlendMap.IsEnabled = true;
                    this.buttonLoadBlend3.IsEnabled = true;
                    this.buttonLoadBlend3.Opacity = 1.0;
                }
                else
                {
                    this.menuLoadBlendMap.IsEnabled = false;
                    this.buttonLoadBlend3.IsEnabled = false;
                    this.buttonLoadBlend3.Opacity = 0.3;
                }
            }
        }

        /// <summary>
        /// Send controls depend on three conditions: whether a projector is selected, whether the
        /// scaler test passes or the override is set, and whether blend-map edit mode is on. Warp
        /// sending and blend sending are never both enabled.
        /// </summary>
        private void UpdateMenu_SendWarpMap(World world)
        {
            //プロジェクタを選択していない場合
            if (m_pjModelInfo.getIPaddress().Length == 0)
            {
                this.menuSend.IsEnabled = false;

                this.buttonSendWarp1.IsEnabled = false;
                this.buttonSendWarp1.Opacity = 0.3;

                this.buttonSendWarp2.IsEnabled = false;
                this.buttonSendWarp2.Opacity = 0.3;

                this.buttonSendWarp3.IsEnabled = false;
                this.buttonSendWarp3.Opacity = 0.3;

                this.buttonSendBlend3.IsEnabled = false;
                this.buttonSendBlend3.Opacity = 0.3;

                this.menuSendBlendMap.IsEnabled = false;
            }
            //プロジェクタを選択している場合
            else
            {
                if (world.TestScalerImplementable() || App.CmdLine_DisableSendLimit)
                {
                    // In blend-map mode the warp send controls are disabled. Blend sending is
                    // enabled here and then withdrawn below when the D3 flag is clear.
                    if (world.Projector.BlendMapEditMode)
                    {
                        this.menuSend.IsEnabled = false;
                        this.menuSendBlendMap.IsEnabled = true;

                        this.buttonSendWarp1.IsEnabled = false;
                        this.buttonSendWarp1.Opacity = 0.3;

                        this.buttonSendWarp2.IsEnabled = false;
                        this.buttonSendWarp2.Opacity = 0.3;

                        this.buttonSendWarp3.IsEnabled = false;
                        this.buttonSendWarp3.Opacity = 0.3;

                        this.buttonSendBlend3.IsEnabled = true;
                        this.buttonSendBlend3.Opacity = 1.0;


                        // The empty branch keeps the blend send controls enabled as set just
                        // above.
                        if (m_pjModelInfo.getD3Flag())
                        {
                        }
                        else
                        {
                            this.menuSendBlendMap.IsEnabled = false;
                            this.buttonSendBlend3.IsEnabled = false;
                            this.buttonSendBlend3.Opacity = 0.3;
                        }
                    }
                    else
                    {
                        this.menuSend.IsEnabled = true;
                        this.menuSendBlendMap.IsEnabled = false;

                        this.buttonSendWarp1.IsEnabled = true;
                        this.buttonSendWarp1.Opacity = 1.0;

                        this.buttonSendWarp2.IsEnabled = true;
                        this.buttonSendWarp2.Opacity = 1.0;

                        this.buttonSendWarp3.IsEnabled = true;
                        this.buttonSendWarp3.Opacity = 1.0;

                        this.buttonSendBlend3.IsEnabled = false;
                        this.buttonSendBlend3.Opacity = 0.3;

                    }
                }
                else
                {
                    // When the scaler test fails, every send button is dimmed. menuSendBlendMap is
                    // not touched here and keeps its previous state.
                    this.menuSend.IsEnabled = false;

                    this.buttonSendWarp1.IsEnabled = false;
                    this.buttonSendWarp1.Opacity = 0.3;

                    this.buttonSendWarp2.IsEnabled = false;
                    this.buttonSendWarp2.Opacity = 0.3;

                    this.buttonSendWarp3.IsEnabled = false;
                    this.buttonSendWarp3.Opacity = 0.3;

                    this.buttonSendBlend3.IsEnabled = false;
                    this.buttonSendBlend3.Opacity = 0.3;
                }

            }
        }

        /// <summary>
        /// Preview is offered only when a projector is selected and blend-map edit mode is off. The
        /// on and off buttons always share one state.
        /// </summary>
        private void UpdateMenu_Preview()
        {

            //プロジェクタ指定が無い場合や高品位モードにはプレビューは無効
            if (m_pjModelInfo.getIPaddress().Length == 0 || world.Projector.BlendMapEditMode)
            {
                this.menuPreview.IsEnabled = false;
                this.buttonPreviewOn.IsEnabled = false;
                this.buttonPreviewOn.Opacity = 0.3;

                this.buttonPreviewOff.IsEnabled = false;
                this.buttonPreviewOff.Opacity = 0.3;

            }
            else
            {
                this.menuPreview.IsEnabled = true;

                this.buttonPreviewOn.IsEnabled = true;
                this.buttonPreviewOn.Opacity = 1.0;

                this.buttonPreviewOff.IsEnabled = true;
                this.buttonPreviewOff.Opacity = 1.0;
            }

        }

        /// <summary>
        /// Warp-map selection follows projector selection alone.
        /// </summary>
        private void UpdateMenu_WarpingMode()
        {
            //プロジェクタを選択していない場合
            if (m_pjModelInfo.getIPaddress().Length == 0)
            {
                this.menuSelectWarpMap.IsEnabled = false;
            }
            else
            {
                this.menuSelectWarpMap.IsEnabled = true;
            }
        }

        /// <summary>
        /// Shows the address, with the name in parentheses when one is given, or the unselected
        /// label. Then the load, send, preview and warping-mode controls are refreshed.
        /// </summary>
        private void UpdateLabel_SelectProjector(string ipaddr, string pjname)
        {
            if (ipaddr.Length > 6 && ipaddr.Length < 16)
            {
                if (pjname.Length > 0)
                {
                    this.textProjector.Text = ipaddr + " (" + pjname + ")";
                }
                else
                {
                    this.textProjector.Text = ipaddr;

                }

            }
            else
            {
                this.textProjector.Text = Properties.Resources.Label_Unselected;
            }

            // These refreshers read m_pjModelInfo, not the ipaddr parameter, so the model info
            // must already hold the new address when this is called.
            UpdateMenu_LoadWarpMap();
            UpdateMenu_SendWarpMap(world);
            UpdateMenu_Preview();
            UpdateMenu_WarpingMode();
        }

        /// <summary>
        /// Keeps the undo menu item and button in the same enabled state, dimming the button when
        /// undo is unavailable.
        /// </summary>
        private void UpdateMenu_Undo(bool flag)
        {
            if (!flag)
            {
                this.menuUndo.IsEnabled = false;
                this.buttonUndo.IsEnabled = false;
                this.buttonUndo.Opacity = 0.3;
            }
            else
            {
                this.menuUndo.IsEnabled = true;
                this.buttonUndo.IsEnabled = true;
                this.buttonUndo.Opacity = 1.0;

            }
        }

        /// <summary>
        /// Mirrors UpdateMenu_Undo for the redo menu item and button.
        /// </summary>
        private void UpdateMenu_Redo(bool flag)
        {
            if (!flag)
            {
                this.menuRedo.IsEnabled = false;
                this.buttonRedo.IsEnabled = false;
                this.buttonRedo.Opacity = 0.3;

            }
            else
            {
                this.menuRedo.IsEnabled = true;
                this.buttonRedo.IsEnabled = true;

                this.buttonRedo.Opacity = 1.0;

            }
        }

        /// <summary>
        /// Shows the resolution text and checks the matching menu item. With flag false every
        /// resolution stays selectable, except HD when the lens type is 0. With flag true only the
        /// matching resolution is enabled.
        /// </summary>
        private void UpdateMenu_Resolution(int HorizontalRes,
            int VerticalRes, bool flag, int GeometricType)
        {
            // Clearing all four checks first ensures that at most one resolution ends up checked.
            this.menuXGA.IsChecked = false;
            this.menuWXGA.IsChecked = false;
            this.menuWUXGA.IsChecked = false;
            this.menuHD.IsChecked = false;

            if (!flag)
            {
                this.menuXGA.IsEnabled = true;
                this.menuWXGA.IsEnabled = true;
                this.menuWUXGA.IsEnabled = true;
                this.menuHD.IsEnabled = true;

                // Lens type 0 disables HD. A current resolution of 1920 x 1080 is still checked
                // below, so the HD item can be checked while disabled.
                if (m_pjModelInfo.getLensType() == 0)
                {
                    this.menuHD.IsEnabled = false;
                }

                if (HorizontalRes == 1024 && VerticalRes == 768)
                {
                    this.textResolution.Text = "1024 x 768";
                    this.menuXGA.IsChecked = true;

                    // The fixed-lens item is enabled for the three non-HD resolutions, disabled
                    // for 1920 x 1080, and left unchanged when the resolution is unknown.
                    this.menuLens_Fixed.IsEnabled = true;
                }
                else if (HorizontalRes == 1280 && VerticalRes == 800)
                {
                    this.textResolution.Text = "1280 x 800";
                    this.menuWXGA.IsChecked = true;

                    this.menuLens_Fixed.IsEnabled = true;
                }
                else if (HorizontalRes == 1920 && VerticalRes == 1200)
                {
                    this.textResolution.Text = "1920 x 1200";
                    this.menuWUXGA.IsChecked = true;

                    this.menuLens_Fixed.IsEnabled = true;
                }
                else if (HorizontalRes == 1920 && VerticalRes == 1080)
                {
                    this.textResolution.Text = "1920 x 1080";
                    this.menuHD.IsChecked = true;

                    this.menuLens_Fixed.IsEnabled = false;
                }
                else
                {
                    // An unmatched pair leaves every item unchecked and shows the unknown label.
                    this.textResolution.Text = Properties.Resources.Label_Unknown;

                }
            }
            else
            {
                // With flag set, all items start disabled and only a recognised resolution
                // re-enables its own item. An unknown resolution therefore leaves all four
                // disabled.
                this.menuXGA.IsEnabled = false;
                this.menuWXGA.IsEnabled = false;
                this.menuWUXGA.IsEnabled = false;
                this.menuHD.IsEnabled = false;

                if (HorizontalRes == 1024 && VerticalRes == 768)
                {
                    this.textResolution.Text = "1024 x 768";
                    this.menuXGA.IsEnabled = true;
                    this.menuXGA.IsChecked = true;
                }
                else if (HorizontalRes == 1280 && VerticalRes == 800)
                {
                    this.textResolution.Text = "1280 x 800";
                    this.menuWXGA.IsEnabled = true;
                    this.menuWXGA.IsChecked = true;
                }
                else if (HorizontalRes == 1920 && VerticalRes == 1200)
                {
                    this.textResolution.Text = "1920 x 1200";
                    this.menuWUXGA.IsEnabled = true;
                    this.menuWUXGA.IsChecked = true;
                }
                else if (HorizontalRes == 1920 && VerticalRes == 1080)
                {
                    this.textResolution.Text = "1920 x 1080";
                    this.menuHD.IsEnabled = true;
                    this.menuHD.IsChecked = true;
                }
                else
                {
                    this.textResolution.Text = Properties.Resources.Label_Unknown;

                }
            }
        }
    }
}
