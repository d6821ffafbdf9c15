/*
 * Handles the projector preview on/off menu commands, the help and About menu items, the
 * background transfer worker, and two of its completion handlers. A preview command checks several
 * busy and readiness guards, then builds a preview map from the first screen's forward map and
 * writes it to previewmap.tmp in the temp directory. It then starts a new BackgroundWorker with a
 * three-item argument list: command name, IP address and geometric type. ftp_DoWork runs on the
 * worker thread, copies model settings into m_ftpCtrl and dispatches on the command name. The
 * completion handlers clear m_ftpRunningFlg, re-enable the UI, turn the result enum into a
 * localized message box and may restart pjTimer, which the send path stopped.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Collections;
using System.Reflection;
using System.Windows.Resources;

using WarpMapMaker2;
using ProjectorCommon;

namespace ProjectorWarpingTool
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Builds the preview map and hands the "Preview_On" request to ftp_DoWork on a fresh
        /// worker, with ftp_RunWorkerCompleted_PreviewOn receiving the outcome. Every guard returns
        /// silently except the delta-model area check, which shows an error before returning.
        /// </summary>
        private void Menu_Projector_Preview_On(object sender, RoutedEventArgs e)
        {
            //第10ブロックは内容が複雑なため、コメントを付記する事
            #region ブロック10　EB-L12000S追加
            //EB-L12000S　 ブリッジ直接操作(Preview On)
            //EB-L12000S　 実行中はボタン操作を制限する
            if (m_ftpRunningFlg) { return; }//目的：処理早期リターン　対象処理を実行する制限条件に合致しない場合
            // A disabled main toolbar acts as a second busy gate: the click is ignored with no
            // message. ftp_RunWorkerCompleted_UpdatePreview sets the toolbar back to enabled when
            // its transfer finishes.
            if (!mainToolBar1.IsEnabled) { return; }//目的：処理早期リターン　対象処理を実行する制限条件に合致しない場合

            // Every later step reads world's screens and projector, so nothing can be built
            // without it.
            if (world == null)
            {
                //stock.txtから型式（プロジェクタ）を未選択の場合は、gridPrjErrorの画面表示のみ
                return;
            }
            if (bInitializing)
            {/// 初期化中(ファイルロード中)は、育成を出さずに即リターン　スプラッシュ表示中にイベント起動された場合を潰す
                return;
            }
            // 一画面用対応
            if (m_pjModelInfo.m_bDeltaModelFlag && world.TestScalerImplementable() == false && !App.CmdLine_DisableSendLimit)
            {
                // This runs only on delta models, when world reports no scaler-implementable area.
                // Passing App.CmdLine_DisableSendLimit on the command line skips this refusal
                // entirely.
                CustomMsgBox.Show(this, ProjectorWarpingTool.Properties.Resources.Message47/*"送信可能な領域がありません"*/, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The timer is stopped only in preview mode and only if it is running, so it stays
            // idle during the transfer. Restarting it is left to a completion handler, as
            // ftp_RunWorkerCompleted_UpdatePreview does at its end.
            if (bPreviewMode && pjTimer.IsEnabled)
            {
                pjTimer.Stop();
            }

            //プレビュー情報生成
            string baseDir = Path.GetDirectoryName(Path.GetTempPath());
            // CreateTemporaryFile(4) is called only outside blend-map edit mode. Its output does
            // not feed the preview data built below.
            if (world.Projector.BlendMapEditMode == false)
            {
                CreateTemporaryFile(4);//第10ブロックでは使用しない
            }
            // This stays zero-length if blend-map edit mode is on but the forward map is not
            // 65x41. In that case a zero-byte previewmap.tmp is written and sent.
            byte[] pmapData = new byte[0];        //プレビューデータ
            if (world.Projector.BlendMapEditMode)
            {
                // ブレンドマップ編集画面ならば、ブレンド調整画面プレビュー用の施工マップを作成
                MeshGDI mesh = GeoSemi.MakeForwardMapPJ(world.Screens[0].ResultMesh3D, world);
                // Only a forward map of exactly 65x41 nodes is thinned for the blend-map preview.
                // Any other size skips encoding.
                if (mesh.NumOfHorizontalMesh == 65 && mesh.NumOfVerticalMesh == 41)
                {
                    // The preview grid is fixed at 17x11, and its validity mesh is created with
                    // the same dimensions so the encoder receives matching sizes.
                    MeshGDI m_previewMapMesh = new MeshGDI(17, 11);
                    MeshValidity m_previewMapValidity = new MeshValidity(17, 11);

                    // Keeping every fourth node maps 65 columns to (65-1)/4+1 = 17 and 41 rows to
                    // (41-1)/4+1 = 11. So the last preview node (16,10) samples source node
                    // (64,40), the far corner of the source mesh.
                    for (int y = 0; y < m_previewMapMesh.NumOfVerticalMesh; ++y)
                    {//間引き（65x41 --> 17x11）
                        for (int x = 0; x < m_previewMapMesh.NumOfHorizontalMesh; ++x)
                        {
                            // Source coordinates are the preview indices scaled by 4, so the
                            // stride must match the 65x41 to 17x11 ratio checked above.
                            int tx = x * 4;
                            int ty = y * 4;
                            // The mesh is row-major. For example, preview node x=2, y=1 reads
                            // source index 4*65+8 = 268.
                            double vx1 = mesh.Mesh[ty * mesh.NumOfHorizontalMesh + tx].X;  //上層の施工マップから間引いて生成
                            double vy1 = mesh.Mesh[ty * mesh.NumOfHorizontalMesh + tx].Y;  //上層の施工マップから間引いて生成
                            // Coordinates are clamped to the projector's pixel range [0,
                            // resolution-1]. For example, with a horizontal resolution of 1920,
                            // -3.5 becomes 0 and 1925.2 becomes 1919.
                            double vx = Math.Min(Math.Max(0.0, vx1), world.Projector.HorizontalResolution - 1);
                            double vy = Math.Min(Math.Max(0.0, vy1), world.Projector.VerticalResolution - 1);
                            m_previewMapMesh.Mesh[y * m_previewMapMesh.NumOfHorizontalMesh + x] = new PointGDI(vx, vy);
                        }
                    }

                    // The blend-map preview carries no individual adjustment points, so null is
                    // passed to the encoder.
                    PointGDI[] hardpoints = null;


                    // The thinned mesh and its fresh validity mesh are encoded into the binary
                    // preview format that is written to previewmap.tmp below.
                    pmapData = GeoSemi.EncodeForwardMapToPreviewMapBIN(m_previewMapMesh, m_previewMapValidity, hardpoints, world);
                }

            }
            else
            {
                // In normal warp editing, the full forward map is encoded without thinning,
                // together with the first screen's own validity mesh.
                Screen screen = world.Screens[0];
                MeshGDI fwmap = GeoSemi.MakeForwardMapPJ(world.Screens[0].ResultMesh3D, world);

                //個別調整点を送信プレビューに表示
                PointGDI[] hardpoints = null;
                // Adjustment points are overlaid on the preview only in four-point edit mode.
                // Every other edit mode sends null.
                if(world.EditMode == EditMode.FourPoint)
                {
                    // The array length comes from the screen's hard-point count for the current
                    // mode. CurrentHardPoints3DGet fills it, then ConvertPoint3DsToGDIs maps each
                    // point into a same-length array of projector GDI coordinates.
                    Point3D[] p3d = new Point3D[screen.NumOfHardPointsGet(world.EditMode)];
                    screen.CurrentHardPoints3DGet(world.EditMode, ref p3d);
                    PointGDI[] p = new PointGDI[p3d.Length];
                    world.Projector.ConvertPoint3DsToGDIs(ref p3d, ref p);

                    hardpoints = p;
                }
                pmapData = GeoSemi.EncodeForwardMapToPreviewMapBIN(fwmap, world.Screens[0].validityMesh, hardpoints, world);
            }
            // GetDirectoryName on the temp path drops its trailing separator, so appending
            // "\\previewmap.tmp" gives exactly one backslash before the file name.
            GeoSemi.SavePreviewMapBINToFile(pmapData, baseDir + "\\previewmap.tmp");

            //プロジェクタ側にプレビュー情報送信（プロジェクタに対して行うため、時間試算）
            m_backgroundWorker = new System.ComponentModel.BackgroundWorker();
            // The worker object itself is passed to m_ftpCtrl as the sender in ftp_DoWork. These
            // two flags therefore decide whether those calls can report progress or observe
            // cancellation.
            m_backgroundWorker.WorkerReportsProgress = true;
            m_backgroundWorker.WorkerSupportsCancellation = true;
            // Preview on and off share ftp_DoWork. Only the completion handler attached on the
            // next line differs.
            m_backgroundWorker.DoWork += new DoWorkEventHandler(ftp_DoWork);
            m_backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ftp_RunWorkerCompleted_PreviewOn);

            // The order of the list is a contract: ftp_DoWork throws unless it has exactly three
            // items, and reads [0] as the command, [1] as the IP address and [2] as the geometric
            // type string.
            System.Collections.ArrayList arg = new System.Collections.ArrayList();
            arg.Add((object)"Preview_On");
            arg.Add((object)m_pjModelInfo.getIPaddress());
            arg.Add((object)m_pjModelInfo.getGeometricType().ToString());

            //バックグラウンドワーカースレッド（ループ実行）を利用
            m_backgroundWorker.RunWorkerAsync(arg);
            // The flag is set after RunWorkerAsync, yet before any completion can clear it.
            // RunWorkerCompleted is raised through the UI thread's dispatcher, which is still busy
            // running this method.
            m_ftpRunningFlg = true;
            #endregion
        }

        /// <summary>
        /// Mirrors Preview On, with these differences: there is no delta-model area check and no
        /// CreateTemporaryFile call, and the timer stops whenever it runs. The full forward map is
        /// always encoded, even in blend-map edit mode.
        /// </summary>
        private void Menu_Projector_Preview_Off(object sender, RoutedEventArgs e)
        {
            //第10ブロックは内容が複雑なため、コメントを付記する事
            #region ブロック10　EB-L12000S追加
            //EB-L12000S　 ブリッジ直接操作(Preview Off)
            //EB-L12000S　 実行中はボタン操作を制限する
            if (m_ftpRunningFlg) { return; }//目的：処理早期リターン　対象処理を実行する制限条件に合致しない場合
            if (!mainToolBar1.IsEnabled) { return; }//目的：処理早期リターン　対象処理を実行する制限条件に合致しない場合

            if (world == null)
            {
                //stock.txtから型式（プロジェクタ）を未選択の場合は、gridPrjErrorの画面表示のみ
                return;
            }
            if (bInitializing)
            {/// 初期化中(ファイルロード中)は、育成を出さずに即リターン　スプラッシュ表示中にイベント起動された場合を潰す
                return;
            }


            // Unlike Preview On, the timer is stopped whenever it is running, regardless of
            // bPreviewMode.
            if (pjTimer.IsEnabled)
            {
                pjTimer.Stop();
            }

            //プレビュー情報生成
            string baseDir = Path.GetDirectoryName(Path.GetTempPath());
            // No blend-map branch exists here, so the thinned 17x11 preview is never produced for
            // Preview Off.
            Screen screen = world.Screens[0];
            MeshGDI fwmap = GeoSemi.MakeForwardMapPJ(world.Screens[0].ResultMesh3D, world);

            //個別調整点を送信プレビューに表示
            PointGDI[] hardpoints = null;
            // This uses the same four-point rule as Preview On: other edit modes send no
            // adjustment points.
            if (world.EditMode == EditMode.FourPoint)
            {
                Point3D[] p3d = new Point3D[screen.NumOfHardPointsGet(world.EditMode)];
                screen.CurrentHardPoints3DGet(world.EditMode, ref p3d);
                PointGDI[] p = new PointGDI[p3d.Length];
                world.Projector.ConvertPoint3DsToGDIs(ref p3d, ref p);

                hardpoints = p;
            }

            // This is always a full-size encode, so pmapData is non-empty whenever the encoder
            // returns data.
            byte[] pmapData = GeoSemi.EncodeForwardMapToPreviewMapBIN(fwmap, world.Screens[0].validityMesh, hardpoints, world);

            // This overwrites the same previewmap.tmp that Preview On writes, so only the latest
            // request's map remains on disk.
            GeoSemi.SavePreviewMapBINToFile(pmapData, baseDir + "\\previewmap.tmp");

            //プロジェクタ側にプレビュー情報送信（プロジェクタに対して行うため、時間試算）
            m_backgroundWorker = new System.ComponentModel.BackgroundWorker();
            m_backgroundWorker.WorkerReportsProgress = true;
            m_backgroundWorker.WorkerSupportsCancellation = true;
            m_backgroundWorker.DoWork += new DoWorkEventHandler(ftp_DoWork);
            // ftp_RunWorkerCompleted_PreviewOff receives this worker's result.
            m_backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ftp_RunWorkerCompleted_PreviewOff);

            System.Collections.ArrayList arg = new System.Collections.ArrayList();
            // "Preview_Off" selects WarpMap_Preview_Off in ftp_DoWork. It is the only command
            // there that also passes item [2], the geometric type.
            arg.Add((object)"Preview_Off");
            arg.Add((object)m_pjModelInfo.getIPaddress());
            arg.Add((object)m_pjModelInfo.getGeometricType().ToString());

            //バックグラウンドワーカースレッド（ループ実行）を利用
            m_backgroundWorker.RunWorkerAsync(arg);
            // This follows the same ordering reason as Preview On: the busy flag is raised before
            // any completion handler can run on the UI thread.
            m_ftpRunningFlg = true;
            #endregion
        }

        /// <summary>
        /// Opens the instruction-guide PDF that sits beside the entry assembly, chosen by the
        /// Language resource string. Values other than English, Japanese or Chinese open nothing.
        /// </summary>
        private void Menu_Help_Contents(object sender, RoutedEventArgs e)
        {
            // While the toolbar is disabled, help is unavailable just like the other menu actions.
            if (!mainToolBar1.IsEnabled) { return; }

            // Uses the folder of the running executable, not the current working directory, so the
            // PDF is found however the program was started.
            string npath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string lang = Properties.Resources.Language;
            if (lang == "English")
            {
                try
                {
                    npath += "\\ProjectorWarpingTool_InstructionGuide_Eng.pdf";
                    // UseShellExecute = true lets the operating system open the PDF in its
                    // associated viewer instead of trying to run it as a program.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(npath) { UseShellExecute = true });
                }
                catch (Exception exc)
                {
                    // A missing file or absent PDF viewer is caught here, and the user sees no
                    // message.
                    string excMsg = exc.Message;
                }
            }
            else if (lang == "Japanese")
            {
                try
                {
                    npath += "\\ProjectorWarpingTool_InstructionGuide_Jpn.pdf";
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(npath) { UseShellExecute = true });
                }
                catch (Exception exc)
                {
                    string excMsg = exc.Message;
                }
            }
            else if (lang == "Chinese")
            {
                try
                {
                    npath += "\\ProjectorWarpingTool_InstructionGuide_Chi.pdf";
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(npath) { UseShellExecute = true });
                }
                catch (Exception exc)
                {
                    string excMsg = exc.Message;
                }
            }
            
        }

        private void Menu_Help_About(object sender, RoutedEventArgs e)
        {
            // Uses the same toolbar gate as the other menu actions, so About cannot open during a
            // transfer.
            if (!mainToolBar1.IsEnabled) { return; }

            // Owner plus CenterOwner place the dialog over the main window.
            About aboutWindow = new About {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = this
            };
            
            // ShowDialog is modal, so this handler does not return until the About window closes.
            aboutWindow.ShowDialog();
        }

        /// <summary>
        /// Expects the same three-item argument list as ftp_DoWork and throws when the count
        /// differs. A null argument simply ends the method.
        /// </summary>
        private void preview_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            if (e.Argument != null)
            {
                ArrayList arg = e.Argument as ArrayList;

                if (arg.Count != 3)
                {
                    throw new Exception("");
                }
                string process = arg[0] as string;
                string strAddr = arg[1] as string;
                string geometricType = arg[2] as string;

                var dispatcher = Application.Current.Dispatcher;
            }
        }

        /// <summary>
        /// Runs on the worker thread. It copies resolution, board and model settings from
        /// m_pjModelInfo into m_ftpCtrl, then calls the m_ftpCtrl method named by the command. That
        /// method receives e, and the completion handlers later cast e.Result to a result enum.
        /// </summary>
        private void ftp_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            if (e.Argument != null)
            {
                ArrayList arg = e.Argument as ArrayList;

                if (arg.Count != 3)
                {
                    // BackgroundWorker catches this exception and passes it as e.Error to the
                    // completion handler. The handlers shown here then only clear m_ftpRunningFlg
                    // and return.
                    throw new Exception("");
                }

                string process = arg[0] as string;
                string strAddr = arg[1] as string;
                string geometricType = arg[2] as string;

                //解像度をもとにメッシュ数を設定
                int hReso = m_pjModelInfo.getHorizontalResolution();
                // Resolution codes are mapped as follows: 1024x768 gives 1, 1280x800 gives 2,
                // 1920x1200 gives 4, and 1920x1080 gives 5. Any other pair, such as 1280x720,
                // falls back to 4, the same as 1920x1200.
                int vReso = m_pjModelInfo.getVerticalResolution();
                if (hReso == 1024 && vReso == 768)
                {
                    m_ftpCtrl.currentResolution = 1;
                }
                else if (hReso == 1280 && vReso == 800)
                {
                    m_ftpCtrl.currentResolution = 2;
                }
                else if ((hReso == 1920 && vReso == 1200))
                {
                    m_ftpCtrl.currentResolution = 4;
                }
                else if ((hReso == 1920 && vReso == 1080))
                {
                    m_ftpCtrl.currentResolution = 5;
                }
                else
                {
                    //FX200_91,92等　メッシュ数不明のため、308で外部制御
                    m_ftpCtrl.currentResolution = 4;
                }

                //マルチメディアボード
                m_ftpCtrl.bMultimediaBoardFlag = m_pjModelInfo.getMultimediaBoardFlag();

                // The delta-model flag and service IP are copied every time, so m_ftpCtrl always
                // reflects the current model info before the command runs.
                m_ftpCtrl.bDeltaModelFlag = m_pjModelInfo.m_bDeltaModelFlag;
                m_ftpCtrl.ServiceIP = m_pjModelInfo.m_ServiceIP;

                // Dispatches on the exact command string from arg[0]. A string matching no case
                // reaches default and calls nothing.
                switch (process)
                {/// 以下，「プロジェクタの初期化→ワーピングデータ転送→各種制御送信」処理
                    /// 扱う処理は，
                    /// プレビュー系送信(確認)
                    /// Warp Map系送信(保存・呼出し・プレビュー・プレビュー:OFF)
                    /// Blending Map系送信(保存・呼出し)
                    /// ステータス入替表示送信
                    /// ブレンディングモード変更送信
                    ///

                    #region プレビュー系送信(確認)
                    case "WarpMap_Preview":
                        {///NOTE スレッド処理を呼び出すイベントメソッドに対応した各種変数をセットし処理実行
                            // Each case first copies bPreviewMode and pjCommand into m_ftpCtrl.
                            // These UI-side fields are read from the worker thread at the moment
                            // the case runs.
                            m_ftpCtrl.bPreviewMode = bPreviewMode;
                            m_ftpCtrl.pjCmd = pjCommand;
                            m_ftpCtrl.WarpMap_Preview(sender as BackgroundWorker, e, strAddr);
                            break;
                        }
                    #endregion

                    #region Warp Map系送信(保存・呼出し・プレビュー・プレビュー:OFF)
                    case "WarpMap_Save1":
                        {
                            m_ftpCtrl.bPreviewMode = bPreviewMode;
                            m_ftpCtrl.pjCmd = pjCommand;
                            // The digit in the command name becomes the slot argument, so
                            // "WarpMap_Save1" through "WarpMap_Save3" pass 1 to 3.
                            m_ftpCtrl.WarpMap_Save(sender as BackgroundWorker, e, strAddr, 1);
                            break;
                        }
                    case "WarpMap_Save2":
                        {
                            m_ftpCtrl.bPreviewMode = bPreviewMode;
                            m_ftpCtrl.pjCmd = pjCommand;
                            m_ftpCtrl.WarpMap_Save(sender as BackgroundWorker, e, strAddr, 2);
                            break;
                        }
                    case "WarpMap_Save3":
                        {
                            m_ftpCtrl.bPreviewMode = bPreviewMode;
                            m_ftpCtrl.pjCmd = pjCommand;
                            m_ftpCtrl.WarpMap_Save(sender as BackgroundWorker, e, strAddr, 3);
                            break;
                        }
                    case "BlendMap_Save1":
                        {
                            m_ftpCtrl.bPreviewMode = bPreviewMode;
                            m_ftpCtrl.pjCmd = pjCommand;
                            // Blend-map saves use the same 1 to 3 slot numbering as warp-map
                            // saves.
                            m_ftpCtrl.BlendMap_Save(sender as BackgroundWorker, e, strAddr, 1);
                            break;
                        }
                    case "BlendMap_Save2":
                        {
                            m_ftpCtrl.bPreviewMode = bPreviewMode;
                            m_ftpCtrl.pjCmd = pjCommand;
                            m_ftpCtrl.BlendMap_Save(sender as BackgroundWorker, e, strAddr, 2);
                            break;
                        }
                    case "BlendMap_Save3":
                        {
                            m_ftpCtrl.bPreviewMode = bPreviewMode;
                            m_ftpCtrl.pjCmd = pjCommand;
                            m_ftpCtrl.BlendMap_Save(sender as BackgroundWorker, e, strAddr, 3);
                            break;
                        }
                    case "WarpMap_Load1":
                        {
                            m_ftpCtrl.bPreviewMode = bPreviewMode;
                            m_ftpCtrl.pjCmd = pjCommand;
                            // Warp-map loads also pass slots 1 to 3, taken from the command-name
                            // suffix.
                            m_ftpCtrl.WarpMap_Load(sender as BackgroundWorker, e, strAddr, 1);
                            break;
                        }
                    case "WarpMap_Load2":
                        {
                            m_ftpCtrl.bPreviewMode = bPreviewMode;
                            m_ftpCtrl.pjCmd = pjCommand;
                            m_ftpCtrl.WarpMap_Load(sender as BackgroundWorker, e, strAddr, 2);
                            break;
                        }
                    case "WarpMap_Load3":
                        {
                            m_ftpCtrl.bPreviewMode = bPreviewMode;
                            m_ftpCtrl.pjCmd = pjCommand;
                            m_ftpCtrl.WarpMap_Load(sender as BackgroundWorker, e, strAddr, 3);
                            break;
                        }
                    case "BlendMap_Load1":
                        {
                            m_ftpCtrl.bPreviewMode = bPreviewMode;
                            m_ftpCtrl.pjCmd = pjCommand;
                            // Blend-map loads follow the same suffix-to-slot rule.
                            m_ftpCtrl.BlendMap_Load(sender as BackgroundWorker, e, strAddr, 1);
                            break;
                        }
                    case "BlendMap_Load2":
                        {
                            m_ftpCtrl.bPreviewMode = bPreviewMode;
                            m_ftpCtrl.pjCmd = pjCommand;
                            m_ftpCtrl.BlendMap_Load(sender as BackgroundWorker, e, strAddr, 2);
                            break;
                        }
                    case "BlendMap_Load3":
                        {
                            m_ftpCtrl.bPreviewMode = bPreviewMode;
                            m_ftpCtrl.pjCmd = pjCommand;
                            m_ftpCtrl.BlendMap_Load(sender as BackgroundWorker, e, strAddr, 3);
                            break;
                        }
                    case "Preview_Off":
                        {
                            m_ftpCtrl.bPreviewMode = bPreviewMode;
                            m_ftpCtrl.pjCmd = pjCommand;
                            // Only this call receives geometricType. Every other case ignores
                            // arg[2].
                            m_ftpCtrl.WarpMap_Preview_Off(sender as BackgroundWorker, e, strAddr, geometricType);
                            break;
                        }
                    case "Preview_On":
                        {
                            m_ftpCtrl.bPreviewMode = bPreviewMode;
                            m_ftpCtrl.pjCmd = pjCommand;
                            // Preview On passes only the address; the preview data itself was
                            // written to previewmap.tmp before the worker started.
                            m_ftpCtrl.WarpMap_Preview_On(sender as BackgroundWorker, e, strAddr);
                            break;
                        }
                    #endregion

                    #region ステータス入替表示送信
                    //EB-L12000S 入替．エリア1を代表表示
                    case "WarpMap_Select0":
                        {
                            m_ftpCtrl.bPreviewMode = bPreviewMode;
                            m_ftpCtrl.pjCmd = pjCommand;
                            // The Select commands pass 0 to 3, while their comments name areas 1
                            // to 4. The index is therefore zero-based: "WarpMap_Select0" displays
                            // area 1.
                            m_ftpCtrl.WarpMap_Select(sender as BackgroundWorker, e, strAddr, 0);
                            break;
                        }
                    //EB-L12000S 入替．エリア2を代表表示
                    case "WarpMap_Select1":
                        {
                            m_ftpCtrl.bPreviewMode = bPreviewMode;
                            m_ftpCtrl.pjCmd = pjCommand;
                            m_ftpCtrl.WarpMap_Select(sender as BackgroundWorker, e, strAddr, 1);
                            break;
                        }
                    //EB-L12000S 入替．エリア3を代表表示
                    case "WarpMap_Select2":
                        {
                            m_ftpCtrl.bPreviewMode = bPreviewMode;
                            m_ftpCtrl.pjCmd = pjCommand;
                            m_ftpCtrl.WarpMap_Select(sender as BackgroundWorker, e, strAddr, 2);
                            break;
                        }
                    //EB-L12000S 入替．エリア4を代表表示
                    case "WarpMap_Select3":
                        {
                            m_ftpCtrl.bPreviewMode = bPreviewMode;
                            m_ftpCtrl.pjCmd = pjCommand;
                            m_ftpCtrl.WarpMap_Select(sender as BackgroundWorker, e, strAddr, 3);
                            break;
                        }
                    #endregion

                    #region ブレンディングモード変更送信
                    //EBZ L12000S ブレンディング・モード選択（ブレンド調整画面）
                    case "BlendingMode_Select0":
                        {
                            m_ftpCtrl.bPreviewMode = bPreviewMode;
                            m_ftpCtrl.pjCmd = pjCommand;
                            // Blending-mode commands pass 0 to 2, taken directly from the digit in
                            // the command name.
                            m_ftpCtrl.BlendingMode_Select(sender as BackgroundWorker, e, strAddr, 0);
                            break;
                        }
                    case "BlendingMode_Select1":
                        {
                            m_ftpCtrl.bPreviewMode = bPreviewMode;
                            m_ftpCtrl.pjCmd = pjCommand;
                            m_ftpCtrl.BlendingMode_Select(sender as BackgroundWorker, e, strAddr, 1);
                            break;
                        }
                    case "BlendingMode_Select2":
                        {
                            m_ftpCtrl.bPreviewMode = bPreviewMode;
                            m_ftpCtrl.pjCmd = pjCommand;
                            m_ftpCtrl.BlendingMode_Select(sender as BackgroundWorker, e, strAddr, 2);
                            break;
                        }
                    #endregion

                    // An unknown command runs nothing on the worker thread.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread when a transfer worker finishes. It re-enables the toolbar, and on
        /// delta models the rendered-canvas scroll viewer, before checking the outcome, so the UI
        /// is usable again even after an error.
        /// </summary>
        private void ftp_RunWorkerCompleted_UpdatePreview(object sender, RunWorkerCompletedEventArgs e)
        {
            mainToolBar1.IsEnabled = true;

            if (m_pjModelInfo.m_bDeltaModelFlag)
            {
                scrollviewer_CanvasRendered.IsEnabled = true;
            }
            //EB-L12000S
            if (e.Error != null)
            {
                // On error, the method returns with no message, and the timer stopped before the
                // send is not restarted on this path.
                m_ftpRunningFlg = false;
                return;
            }
            //EB-L12000S
            if (e.Cancelled)
            {
                m_ftpRunningFlg = false;
            }

            // The busy flag is cleared on every path that reaches this point, so another transfer
            // may start once the message box is dismissed.
            m_ftpRunningFlg = false;

            #region ブロック10　EB-L12000S追加 戻値分岐内を編集
            //EB-L12000S 戻値による処理分岐
            string strMessage = "";
            // Most failures show Message15 with a detail message in parentheses on a new line. For
            // example, FtpMode_NotOff gives Message15 + "\n(" + Message12 + ")". IPAddress_Invalid
            // shows Message10 alone and Upload_Error shows Message15 alone, while Success and
            // unlisted values show nothing.
            switch ((ProjectorCommon.WarpMapSendResult)e.Result)
            {
                case ProjectorCommon.WarpMapSendResult.IPAddress_Invalid:
                    CustomMsgBox.Show(this, ProjectorWarpingTool.Properties.Resources.Message10, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ProjectorCommon.WarpMapSendResult.GetFtpStatus_Fail:
                    strMessage = ProjectorWarpingTool.Properties.Resources.Message15 + "\n(" + ProjectorWarpingTool.Properties.Resources.Message11 + ")";
                    CustomMsgBox.Show(this, strMessage, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ProjectorCommon.WarpMapSendResult.FtpMode_NotOff:
                    strMessage = ProjectorWarpingTool.Properties.Resources.Message15 + "\n(" + ProjectorWarpingTool.Properties.Resources.Message12 + ")";
                    CustomMsgBox.Show(this, strMessage, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ProjectorCommon.WarpMapSendResult.SetFtpMode_Fail:
                    strMessage = ProjectorWarpingTool.Properties.Resources.Message15 + "\n(" + ProjectorWarpingTool.Properties.Resources.Message13 + ")";
                    CustomMsgBox.Show(this, strMessage, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                // The second FTP-status failure reuses the same detail text, Message11, as the
                // first.
                case ProjectorCommon.WarpMapSendResult.GetFtpStatus_Fail2:
                    strMessage = ProjectorWarpingTool.Properties.Resources.Message15 + "\n(" + ProjectorWarpingTool.Properties.Resources.Message11 + ")";
                    CustomMsgBox.Show(this, strMessage, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ProjectorCommon.WarpMapSendResult.FtpMode_NotWarping:
                    strMessage = ProjectorWarpingTool.Properties.Resources.Message15 + "\n(" + ProjectorWarpingTool.Properties.Resources.Message14 + ")";
                    CustomMsgBox.Show(this, strMessage, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ProjectorCommon.WarpMapSendResult.Upload_Error:
                    CustomMsgBox.Show(this, ProjectorWarpingTool.Properties.Resources.Message15, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ProjectorCommon.WarpMapSendResult.WarpMapTransferUpdate_Fail:
                    strMessage = ProjectorWarpingTool.Properties.Resources.Message15 + "\n(" + ProjectorWarpingTool.Properties.Resources.Message16 + ")";
                    CustomMsgBox.Show(this, strMessage, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                // This reuses Message47, the same text Preview On shows when a delta model has no
                // sendable area.
                case ProjectorCommon.WarpMapSendResult.SetWarpMapPreview_Fail:
                    // 一画面用対応
                    CustomMsgBox.Show(this, ProjectorWarpingTool.Properties.Resources.Message47, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ProjectorCommon.WarpMapSendResult.Success:
                default:
                    break;
            }
            #endregion

            //EB-L12000S
            if (bPreviewMode && !pjTimer.IsEnabled)
            {
                // The timer restarts only in preview mode and only if it is not already running.
                // The error path above returns before this point and leaves it stopped.
                pjTimer.Start();
            }

        }

        /// <summary>
        /// Completion handler for a warp-map load. It re-enables the whole window and closes
        /// sendingMsg before checking the outcome, so neither stays locked or open after an error.
        /// </summary>
        private void ftp_RunWorkerCompleted_LoadWarp1(object sender, RunWorkerCompletedEventArgs e)
        {
            this.IsEnabled = true;      //操作不能解除

            //EB-L12000S 送信中メッセージCLOSE
            sendingMsg.Close();
            //EB-L12000S
            if (e.Error != null)
            {
                // On error, nothing further happens: no message, no RefreshView and no timer
                // restart.
                m_ftpRunningFlg = false;
                return;
            }
            //EB-L12000S
            if (e.Cancelled)
            {
                m_ftpRunningFlg = false;
            }

            //読込結果確認
            m_ftpRunningFlg = false;    //ここまで既にr戻っていることが確定のため、処理再開可

            #region ブロック10　EB-L12000S追加 戻値分岐内を編集
            //EB-L12000S 戻値による処理分岐
            string strMessage = "";
            // On Success, the confirmation Message17 appears only when ShowLoadWarpMap returns
            // true. Most download-stage failures show Message26 with a detail line. Download_Error
            // shows Message26 alone, and the power, IP and model-info failures each use their own
            // single message.
            switch ((ProjectorCommon.WarpMapLoadResult)e.Result)
            {
                case ProjectorCommon.WarpMapLoadResult.Success:
                    if(ShowLoadWarpMap())
                        CustomMsgBox.Show(this, ProjectorWarpingTool.Properties.Resources.Message17, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                case ProjectorCommon.WarpMapLoadResult.GetPowerStatus_Fail:
                    CustomMsgBox.Show(this, ProjectorWarpingTool.Properties.Resources.Message32, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ProjectorCommon.WarpMapLoadResult.PowerStatus_NotOn:
                    CustomMsgBox.Show(this, ProjectorWarpingTool.Properties.Resources.Message33, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ProjectorCommon.WarpMapLoadResult.IPAddress_Invalid:
                    CustomMsgBox.Show(this, ProjectorWarpingTool.Properties.Resources.Message10, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ProjectorCommon.WarpMapLoadResult.GetLastSendMap_Fail:
                    strMessage = ProjectorWarpingTool.Properties.Resources.Message26 + "\n(" + ProjectorWarpingTool.Properties.Resources.Message20 + ")";
                    CustomMsgBox.Show(this, strMessage, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ProjectorCommon.WarpMapLoadResult.LastSendMap_None:
                    strMessage = ProjectorWarpingTool.Properties.Resources.Message26 + "\n(" + ProjectorWarpingTool.Properties.Resources.Message21 + ")";
                    CustomMsgBox.Show(this, strMessage, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ProjectorCommon.WarpMapLoadResult.LastSendMap_Blending:
                    strMessage = ProjectorWarpingTool.Properties.Resources.Message26 + "\n(" + ProjectorWarpingTool.Properties.Resources.Message22 + ")";
                    CustomMsgBox.Show(this, strMessage, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ProjectorCommon.WarpMapLoadResult.GetFtpStatus_Fail:
                    strMessage = ProjectorWarpingTool.Properties.Resources.Message26 + "\n(" + ProjectorWarpingTool.Properties.Resources.Message11 + ")";
                    CustomMsgBox.Show(this, strMessage, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ProjectorCommon.WarpMapLoadResult.FtpMode_Other:
                    strMessage = ProjectorWarpingTool.Properties.Resources.Message26 + "\n(" + ProjectorWarpingTool.Properties.Resources.Message12 + ")";
                    CustomMsgBox.Show(this, strMessage, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ProjectorCommon.WarpMapLoadResult.SetFtpMode_Fail:
                    strMessage = ProjectorWarpingTool.Properties.Resources.Message26 + "\n(" + ProjectorWarpingTool.Properties.Resources.Message13 + ")";
                    CustomMsgBox.Show(this, strMessage, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ProjectorCommon.WarpMapLoadResult.GetFtpStatus_Fail2:
                    strMessage = ProjectorWarpingTool.Properties.Resources.Message26 + "\n(" + ProjectorWarpingTool.Properties.Resources.Message11 + ")";
                    CustomMsgBox.Show(this, strMessage, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ProjectorCommon.WarpMapLoadResult.FtpMode_NotWarping:
                    strMessage = ProjectorWarpingTool.Properties.Resources.Message26 + "\n(" + ProjectorWarpingTool.Properties.Resources.Message25 + ")";
                    CustomMsgBox.Show(this, strMessage, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ProjectorCommon.WarpMapLoadResult.Download_Error:
                    CustomMsgBox.Show(this, ProjectorWarpingTool.Properties.Resources.Message26, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ProjectorCommon.WarpMapLoadResult.GetModelInfo_Fail:
                    CustomMsgBox.Show(this, ProjectorWarpingTool.Properties.Resources.Message53_1, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                //画面変動が大きいとの理由から読込失敗時はエラー修正に関する情報は記載を不可とする。
                case ProjectorCommon.WarpMapLoadResult.Load_Fail:
                    strMessage = Properties.Resources.Message60;
                    CustomMsgBox.Show(this, strMessage, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                default:
                    break;
            }
            #endregion            

            // The view is redrawn for every non-error result, failures included, so the display
            // always reflects world after a load attempt.
            RefreshView(this.world);

            // The timer restarts here only for non-success results in preview mode. After a
            // successful load, this handler leaves it stopped.
            if (bPreviewMode && (ProjectorCommon.WarpMapLoadResult)e.Result != ProjectorCommon.WarpMapLoadResult.Success && !pjTimer.IsEnabled)
            {
                pjTimer.Start();
            }
        }
    }
}
