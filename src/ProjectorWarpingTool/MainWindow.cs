/*
 * Keeps the main window's menus and toolbar in step with the current World, loads edited data back
 * from fixed files in the temporary folder, and turns keyboard input into warp-point edits.
 * ShowLoadWarpMap and ShowLoadGeoForward each build a new World, swap it into the shared world
 * field, and then run the UpdateMenu_* methods. They also restart the undo chain through
 * CreateUndoRedoData, which writes numbered forwardmap snapshots. UpdateMenu_BlendMapEditMode
 * reads world.Projector.BlendMapEditMode, so that flag must be set before it runs. The key
 * handlers share the bKeyDown_* flags and the previous-key fields: KeyDown marks an edit, and
 * KeyUp commits it as one undo step.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;

using WarpMapMaker2;

namespace ProjectorWarpingTool
{
    public partial class MainWindow : Window
    {
                        
        /// <summary>
        ///  Updating screen type menu.
        /// </summary>
        private void UpdateMenu_ScreenType(Screen screen)
        {
            // All eight menu items are cleared first, so that afterwards only the one matching the
            // screen is checked. The toolbar buttons are never cleared here; this method only sets
            // the matching one.
            menuScreenTypeFlat.IsChecked = false;
            menuScreenTypeHorizontalCylinder.IsChecked = false;
            menuScreenTypeVerticalCylinder.IsChecked = false;
            menuScreenTypeSphere.IsChecked = false;
            menuScreenTypeTorus.IsChecked = false;
            menuScreenTypeHorizontalFolded.IsChecked = false;
            menuScreenTypeVerticalFolded.IsChecked = false;
            menuScreenTypeCoarseGrid.IsChecked = false;

            // The case is chosen by the runtime class name of the screen. Any other class leaves
            // every menu item unchecked and no button changed.
            switch (screen.GetType().Name)
            {
                case "FlatScreen":
                    menuScreenTypeFlat.IsChecked = true;
                    buttonScreenFlat.IsChecked = true;
                    break;
                case "HorizontalCylindricalScreen":
                    menuScreenTypeHorizontalCylinder.IsChecked = true;
                    buttonScreenHorizontalCylinder.IsChecked = true;
                    break;
                case "VerticalCylindricalScreen":
                    menuScreenTypeVerticalCylinder.IsChecked = true;
                    buttonScreenVerticalCylinder.IsChecked = true;
                    break;
                case "SphericalScreen":
                    menuScreenTypeSphere.IsChecked = true;
                    buttonScreenSphere.IsChecked = true;
                    break;
                case "ToricScreen":
                    menuScreenTypeTorus.IsChecked = true;
                    buttonScreenTorus.IsChecked = true;
                    break;
                case "HorizontalFoldedScreen":
                    menuScreenTypeHorizontalFolded.IsChecked = true;
                    buttonScreenHorizontalFolded.IsChecked = true;
                    break;
                case "VerticalFoldedScreen":
                    menuScreenTypeVerticalFolded.IsChecked = true;
                    buttonScreenVerticalFolded.IsChecked = true;
                    break;
                case "CoarseGridScreen":
                    menuScreenTypeCoarseGrid.IsChecked = true;
                    buttonScreenCoarseGrid.IsChecked = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        ///  Updating view mode menu.
        /// </summary>
        private void UpdateMenu_ViewMode(ViewMode viewMode)
        {
            // The three view-mode menu items are cleared first, and the matching one is checked
            // below. An unlisted mode leaves all three unchecked.
            menuViewModeFillWindow.IsChecked = false;
            menuViewModeOneToOne.IsChecked = false;
            menuViewModeSmall.IsChecked = false;

            switch (viewMode)
            {
                case ViewMode.FillWindow:
                    menuViewModeFillWindow.IsChecked = true;
                    buttonViewModeFillWindow.IsChecked = true;
                    break;
                case ViewMode.OneToOne:
                    menuViewModeOneToOne.IsChecked = true;
                    buttonViewModeOneToOne.IsChecked = true;
                    break;
                case ViewMode.Small:
                    menuViewModeSmall.IsChecked = true;
                    buttonViewModeSmall.IsChecked = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Updating edit mode menu.
        /// </summary>
        private void UpdateMenu_EditMode(EditMode editMode)
        {
            // Works like the screen-type update: both menu items are cleared, then only the one
            // for the mode is checked. Any other EditMode value leaves both unchecked.
            menuEditModePoint.IsChecked = false;
            menuEditModeMesh.IsChecked = false;

            switch (editMode)
            {
                case EditMode.FourPoint:
                    menuEditModePoint.IsChecked = true;
                    buttonEditModePoint.IsChecked = true;
                    break;

                case EditMode.Mesh:
                    menuEditModeMesh.IsChecked = true;
                    buttonEditModeMesh.IsChecked = true;
                    break;
            }

        }

        /// <summary>
        /// Update "Deviation correction" menu.
        /// </summary>
        private void UpdateMenu_OvertheLimitCorrection()
        {
            // The menu starts enabled on each call, and the standard-projector branch below
            // disables it again.
            menuOvertheLimitCorrection.IsEnabled = true;

            menuOvertheLimitCorrectionDisable.IsChecked = false;
            menuOvertheLimitCorrectionEnable.IsChecked = false;

            // Geometric type 0 turns the menu off and also clears the command-line flag, so later
            // code reading App.CmdLine_DisableSendLimit sees false for this projector.
            if (m_pjModelInfo.getGeometricType() == 0)  // Type Of Standard projector
            {
                if (App.CmdLine_DisableSendLimit)
                {
                    App.CmdLine_DisableSendLimit = false;
                }
                menuOvertheLimitCorrection.IsEnabled = false;
            }
            else
            {
                // When App.CmdLine_DisableSendLimit is true, the "Enable" item is the one checked,
                // and "Disable" otherwise. The two items are always set to opposite states in this
                // branch.
                if (App.CmdLine_DisableSendLimit)
                {
                    menuOvertheLimitCorrectionDisable.IsChecked = false;
                    menuOvertheLimitCorrectionEnable.IsChecked = true;
                }
                else
                {
                    menuOvertheLimitCorrectionDisable.IsChecked = true;
                    menuOvertheLimitCorrectionEnable.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Change status of Blending mode 
        /// </summary>
        public void UpdateMenu_BlendMapEditMode()
        {
            // Blend-map editing locks the window to one setup: coarse-grid screen, Small view with
            // its zoom slider, and mesh editing. Zoom, projector selection, resolution, lens, warp
            // map, preview, angle and every other screen or view choice are disabled and dimmed to
            // 0.3 opacity.
            if (world.Projector.BlendMapEditMode)
            {
                menuZoomIn.IsEnabled = false;
                menuZoomOut.IsEnabled = false;

                menuSelectProjector.IsEnabled = false;

                menyResolution.IsEnabled = false;
                menuLensType.IsEnabled = false;

                menuSelectWarpMap.IsEnabled = false;

                menuScreenTypeFlat.IsEnabled = false;
                menuScreenTypeHorizontalCylinder.IsEnabled = false;
                menuScreenTypeVerticalCylinder.IsEnabled = false;
                menuScreenTypeSphere.IsEnabled = false;
                menuScreenTypeTorus.IsEnabled = false;
                menuScreenTypeHorizontalFolded.IsEnabled = false;
                menuScreenTypeVerticalFolded.IsEnabled = false;
                // The coarse-grid menu item is the only screen type left enabled in this mode.
                menuScreenTypeCoarseGrid.IsEnabled = true;

                menuViewModeFillWindow.IsEnabled = false;
                menuViewModeOneToOne.IsEnabled = false;
                menuViewModeSmall.IsEnabled = true;

                buttonZoomIn.IsEnabled = false;
                buttonZoomIn.Opacity = 0.3;
                buttonZoomOut.IsEnabled = false;
                buttonZoomOut.Opacity = 0.3;

                buttonSelectProjector.IsEnabled = false;
                buttonSelectProjector.Opacity = 0.3;

                // Blending-mode selection needs both a non-empty projector IP address and
                // getD3Flag() true. If either is missing, the menu item and button stay disabled.
                if (m_pjModelInfo.getIPaddress().Length == 0)
                {
                    menuSelectBlendingMode.IsEnabled = false;
                    buttonSelectBlendingMode.IsEnabled = false;
                    buttonSelectBlendingMode.Opacity = 0.3;
                }
                else
                {
                    if (m_pjModelInfo.getD3Flag())
                    {
                        menuSelectBlendingMode.IsEnabled = true;
                        buttonSelectBlendingMode.IsEnabled = true;
                        buttonSelectBlendingMode.Opacity = 1.0;
                    }
                    else
                    {
                        menuSelectBlendingMode.IsEnabled = false;
                        buttonSelectBlendingMode.IsEnabled = false;
                        buttonSelectBlendingMode.Opacity = 0.3;
                    }

                }

                menuProjectorAngle.IsEnabled = false;

                buttonSetupAngle.IsEnabled = false;

                buttonScreenFlat.IsChecked = false;
                buttonScreenFlat.IsEnabled = false;
                buttonScreenFlat.Opacity = 0.3;

                buttonScreenHorizontalCylinder.IsChecked = false;
                buttonScreenHorizontalCylinder.IsEnabled = false;
                buttonScreenHorizontalCylinder.Opacity = 0.3;

                buttonScreenVerticalCylinder.IsChecked = false;
                buttonScreenVerticalCylinder.IsEnabled = false;
                buttonScreenVerticalCylinder.Opacity = 0.3;

                buttonScreenSphere.IsChecked = false;
                buttonScreenSphere.IsEnabled = false;
                buttonScreenSphere.Opacity = 0.3;

                buttonScreenTorus.IsChecked = false;
                buttonScreenTorus.IsEnabled = false;
                buttonScreenTorus.Opacity = 0.3;

                buttonScreenHorizontalFolded.IsChecked = false;
                buttonScreenHorizontalFolded.IsEnabled = false;
                buttonScreenHorizontalFolded.Opacity = 0.3;

                buttonScreenVerticalFolded.IsChecked = false;
                buttonScreenVerticalFolded.IsEnabled = false;
                buttonScreenVerticalFolded.Opacity = 0.3;

                // Only the coarse-grid button is kept on. It is not checked here;
                // UpdateMenu_ScreenType checks it when the screen is a CoarseGridScreen.
                buttonScreenCoarseGrid.IsEnabled = true;
                buttonScreenCoarseGrid.Opacity = 1.0;

                buttonViewModeFillWindow.IsChecked = false;
                buttonViewModeFillWindow.IsEnabled = false;
                buttonViewModeFillWindow.Opacity = 0.3;

                buttonViewModeOneToOne.IsChecked = false;
                buttonViewModeOneToOne.IsEnabled = false;
                buttonViewModeOneToOne.Opacity = 0.3;

                buttonViewModeSmall.IsEnabled = true;
                buttonViewModeSmall.Opacity = 1.0;

                sliderVideModeSmallZoomFactor.IsEnabled = true;
                sliderVideModeSmallZoomFactor.Opacity = 1.0;

                menuPreview.IsEnabled = false;

                buttonPreviewOn.IsEnabled = false;
                buttonPreviewOn.Opacity = 0.3;
                buttonPreviewOff.IsEnabled = false;
                buttonPreviewOff.Opacity = 0.3;

                menuEditModePoint.IsEnabled = false;

                buttonEditModePoint.IsChecked = false;
                buttonEditModePoint.IsEnabled = false;
                buttonEditModePoint.Opacity = 0.3;

                buttonEditModeMesh.IsEnabled = true;
                buttonEditModeMesh.Opacity = 1.0;
            }
            else
            {
                // Normal editing is the reverse of the branch above. The coarse-grid screen, Small
                // view and zoom slider are unchecked, disabled and dimmed, and the other screen
                // and view choices become available again.
                menuZoomIn.IsEnabled = true;
                menuZoomOut.IsEnabled = true;

                menuSelectProjector.IsEnabled = true;

                menyResolution.IsEnabled = true;
                menuLensType.IsEnabled = true;

                // Choosing a warp map needs a projector address. With an empty IP address string,
                // this menu item stays disabled.
                if (m_pjModelInfo.getIPaddress().Length == 0)
                {
                    menuSelectWarpMap.IsEnabled = false;
                }
                else
                {
                    menuSelectWarpMap.IsEnabled = true;
                }

                // Blending-mode selection is always off outside blend-map editing, whatever the
                // address or D3 flag.
                menuSelectBlendingMode.IsEnabled = false;

                menuScreenTypeFlat.IsEnabled = true;
                menuScreenTypeHorizontalCylinder.IsEnabled = true;
                menuScreenTypeVerticalCylinder.IsEnabled = true;
                menuScreenTypeSphere.IsEnabled = true;
                menuScreenTypeTorus.IsEnabled = true;
                menuScreenTypeHorizontalFolded.IsEnabled = true;
                menuScreenTypeVerticalFolded.IsEnabled = true;
                menuScreenTypeCoarseGrid.IsEnabled = false;

                menuViewModeFillWindow.IsEnabled = true;
                menuViewModeOneToOne.IsEnabled = true;
                menuViewModeSmall.IsEnabled = false;

                buttonZoomIn.IsEnabled = true;
                buttonZoomIn.Opacity = 1.0;
                buttonZoomOut.IsEnabled = true;
                buttonZoomOut.Opacity = 1.0;

                buttonSelectProjector.IsEnabled = true;
                buttonSelectProjector.Opacity = 1.0;

                buttonSelectBlendingMode.IsEnabled = false;
                buttonSelectBlendingMode.Opacity = 0.3;

                buttonScreenFlat.IsEnabled = true;
                buttonScreenFlat.Opacity = 1.0;

                buttonScreenHorizontalCylinder.IsEnabled = true;
                buttonScreenHorizontalCylinder.Opacity = 1.0;

                buttonScreenVerticalCylinder.IsEnabled = true;
                buttonScreenVerticalCylinder.Opacity = 1.0;

                buttonScreenSphere.IsEnabled = true;
                buttonScreenSphere.Opacity = 1.0;

                buttonScreenTorus.IsEnabled = true;
                buttonScreenTorus.Opacity = 1.0;

                buttonScreenHorizontalFolded.IsEnabled = true;
                buttonScreenHorizontalFolded.Opacity = 1.0;

                buttonScreenVerticalFolded.IsEnabled = true;
                buttonScreenVerticalFolded.Opacity = 1.0;

                buttonScreenCoarseGrid.IsChecked = false;
                buttonScreenCoarseGrid.IsEnabled = false;
                buttonScreenCoarseGrid.Opacity = 0.3;

                buttonViewModeFillWindow.IsEnabled = true;
                buttonViewModeFillWindow.Opacity = 1.0;

                buttonViewModeOneToOne.IsEnabled = true;
                buttonViewModeOneToOne.Opacity = 1.0;

                buttonViewModeSmall.IsChecked = false;
                buttonViewModeSmall.IsEnabled = false;
                buttonViewModeSmall.Opacity = 0.3;

                sliderVideModeSmallZoomFactor.IsEnabled = false;
                sliderVideModeSmallZoomFactor.Opacity = 0.3;

                menuEditModePoint.IsEnabled = true;

                buttonEditModePoint.IsEnabled = true;
                buttonEditModePoint.Opacity = 1.0;

                buttonEditModeMesh.IsEnabled = true;
                buttonEditModeMesh.Opacity = 1.0;

                if (m_pjModelInfo.getIPaddress().Length == 0)
                {
                    menuPreview.IsEnabled = false;
                    buttonPreviewOn.IsEnabled = false;
                    buttonPreviewOn.Opacity = 0.3;
                    buttonPreviewOff.IsEnabled = false;
                    buttonPreviewOff.Opacity = 0.3;
                }
                else
                {
                    menuPreview.IsEnabled = true;
                    buttonPreviewOn.IsEnabled = true;
                    buttonPreviewOn.Opacity = 1.0;
                    buttonPreviewOff.IsEnabled = true;
                    buttonPreviewOff.Opacity = 1.0;
                }

                menuProjectorAngle.IsEnabled = true;

                buttonSetupAngle.IsEnabled = true;

                // The lens-type menu is refreshed last, so it can override the plain enable at the
                // top of this branch with the model's own lens settings.
                UpdateMenu_LensType(m_pjModelInfo.getLensType(), m_pjModelInfo.getLensTypeFlag());
            }
        }

        /// <summary>
        /// Saving world data for undo and redo.
        /// </summary>
        /// <param name="bByKeyboard">True when the index is advanced after saving.</param>
        private void CreateUndoRedoData(bool bByKeyboard)
        {
            // The order of the increment decides the snapshot number. With false, the index rises
            // before the save: from -1 it writes forwardmap.0 and leaves the index at 0. With
            // true, it writes under the current index and rises afterwards: from 3 it writes
            // forwardmap.3 and leaves 4.
            if (!bByKeyboard)
            {
                indexUndoRedo++;
            }

            // GetDirectoryName strips the trailing separator from the temp path, so the separator
            // can be added back below without doubling it.
            string tempPath = System.IO.Path.GetDirectoryName(System.IO.Path.GetTempPath());

            try
            {
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(World));
                System.IO.StreamWriter sw = new System.IO.StreamWriter(tempPath + "\\forwardmap." + indexUndoRedo.ToString());

                serializer.Serialize(sw, world);
                sw.Close();
            }
            catch (System.InvalidOperationException err)
            {
                CustomMsgBox.Show(this, err.Message.ToString(), Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // If serialization throws InvalidOperationException, the method has already returned
            // above. In that case this increment, the redo limit and the button states below stay
            // unchanged.
            if (bByKeyboard)
            {
                indexUndoRedo++;
            }

            // A new snapshot becomes the newest one kept, so anything that could have been redone
            // past it is dropped. Redo is disabled to match.
            indexRedoLimit = indexUndoRedo;

            menuRedo.IsEnabled = false;
            buttonRedo.IsEnabled = false;
            buttonRedo.Opacity = 0.3;

            // Undo is only ever enabled here, never disabled. It needs an index above 0: the first
            // snapshot after a reset, at index 0, leaves undo off, and the second, at index 1,
            // turns it on.
            if ((menuUndo.IsEnabled == false) && (indexUndoRedo > 0))
            {
                menuUndo.IsEnabled = true;
                buttonUndo.IsEnabled = true;
                buttonUndo.Opacity = 1.0;
            }
        }

        /// <summary>
        /// Delete temporary file
        /// </summary>
        private void DeleteTemporaryForwardmap()
        {
            return;
        }

        /// <summary>
        /// Load warp map file.
        /// </summary>
        /// <returns>True - Success, False - failure</returns>
        private bool ShowLoadWarpMap()
        {
            // Get Edit mode
            EditMode prevMode = world.EditMode; 
            // Get View mode
            ViewMode view_mode = ViewMode.FillWindow;
            // Get limit mode
            LimitterMode limitMode = world.LimitterMode;

            // to restore .txt file to world
            string tempPath = System.IO.Path.GetDirectoryName(System.IO.Path.GetTempPath());

            // The loaded data goes into a separate World first, so a read failure or a lens
            // mismatch returns false and leaves the current world untouched.
            World newWorld;
            try
            {
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(World));
                // Reads forwardmap.tmp from the same temp folder that CreateUndoRedoData writes
                // its numbered snapshots to.
                System.IO.StreamReader sr = new System.IO.StreamReader(tempPath + "\\forwardmap.tmp");

                newWorld = (World)(serializer.Deserialize(sr));
                // Normalization uses the current model's geometric type together with the blend
                // flag stored in the file.
                newWorld.NormalizeAfterDeSerialize(m_pjModelInfo.getGeometricType(), newWorld.Projector.BlendMapEditMode);
                sr.Close();

                // A map made for another lens type is rejected with a message, and false is
                // returned before anything is swapped in.
                if(newWorld.Projector.LensType != world.Projector.LensType)
                {
                    CustomMsgBox.Show(this, Properties.Resources.Message2_2,
                        Properties.Resources.MainWindow_Title,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
            catch (System.InvalidOperationException err)
            {
                CustomMsgBox.Show(this, err.Message.ToString(),
                    Properties.Resources.MainWindow_Title,
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            // When world is null, nothing is swapped or refreshed, yet the method still returns
            // true.
            if (world != null)
            {
                world = newWorld;
                // Change Edit mode to previous mode
                world.EditMode = prevMode;
                // Change View mode to previous mode
                world.ViewMode = view_mode;
                // Change Limit mode to previous mode
                world.LimitterMode = limitMode;

                // screen_type is a numeric code from 0 to 7 that follows the order of the
                // screen-type menu. An unknown screen class falls back to 0, the same code as
                // FlatScreen.
                string typeName = world.Screens[0].GetType().Name;

                if (typeName == "FlatScreen")
                {
                    screen_type = 0;
                }
                else if (typeName == "HorizontalCylindricalScreen")
                {
                    screen_type = 1;
                }
                else if (typeName == "VerticalCylindricalScreen")
                {
                    screen_type = 2;
                }
                else if (typeName == "SphericalScreen")
                {
                    screen_type = 3;
                }
                else if (typeName == "ToricScreen")
                {
                    screen_type = 4;
                }
                else if (typeName == "HorizontalFoldedScreen")
                {
                    screen_type = 5;
                }
                else if (typeName == "VerticalFoldedScreen")
                {
                    screen_type = 6;
                }
                else if (typeName == "CoarseGridScreen")
                {
                    screen_type = 7;
                }
                else
                {
                    screen_type = 0;
                }

                // A loaded warp map always leaves blend-map editing. This must be set before
                // UpdateMenu_BlendMapEditMode runs below, because that method reads the flag.
                world.Projector.BlendMapEditMode = false;

                RefreshView(world);

                UpdateMenu_Undo(false);
                UpdateMenu_Redo(false);

                // Setting -1 and then calling CreateUndoRedoData(false) writes the loaded world as
                // snapshot forwardmap.0. That snapshot is the new start of the undo chain, and
                // Undo stays disabled because the index is 0.
                indexUndoRedo = -1;
                CreateUndoRedoData(false);

                UpdateMenu_SendWarpMap(world);

                UpdateMenu_Resolution(m_pjModelInfo.getHorizontalResolution(), m_pjModelInfo.getVerticalResolution(), m_pjModelInfo.getResolutionFlag(), m_pjModelInfo.getGeometricType());

                UpdateMenu_LensType(m_pjModelInfo.getLensType(), m_pjModelInfo.getLensTypeFlag());

                UpdateMenu_ScreenType(world.Screens[0]);

                UpdateMenu_ProjectorAngle(world.Projector.HorizontalOffset, world.Projector.VerticalOffset, world.Projector.HorizontalFieldOfViewInDegree);

                UpdateMenu_ViewMode(view_mode);

                // This runs after the resolution, lens, screen and view updates, so its enable and
                // disable states are the final ones. In normal mode it also ends by refreshing the
                // lens menu again.
                UpdateMenu_BlendMapEditMode();

                if (bPreviewMode)
                {
                    UpdatePreview();
                }
            }
            // The method also returns true when world was null and nothing was loaded.
            return true;
        }

        /// <summary>
        /// Load geometric correction file.
        /// </summary>
        /// <returns>True - Success, False - failure</returns>
        private bool ShowLoadGeoForward()
        {
           // Get Edit mode
            EditMode edit_mode = EditMode.Mesh;
            
            // Get View mode
            ViewMode view_mode = ViewMode.Small;

            // Get limit mode
            LimitterMode limitMode = world.LimitterMode;

            // The new world is built from the current projector and always uses a
            // CoarseGridScreen. ScreensSpare[0] receives a clone of that screen.
            World newworld = new World(world.Projector);
            newworld.NormalizeAfterDeSerialize(m_pjModelInfo.getGeometricType(), newworld.Projector.BlendMapEditMode);
            // Set screen type
            newworld.Screens[0] = new CoarseGridScreen();
            newworld.ScreensSpare[0] = newworld.Screens[0].MakeClone();

            // Read Blending map data(Alpha)
            string fileName_blend;
            // Geo-intensity0.txt is read as one string and stored on the current world's
            // projector, before the forward data is read.
            fileName_blend = System.IO.Path.GetDirectoryName(System.IO.Path.GetTempPath()) + "\\Geo-intensity0.txt";
            try
            {
                System.IO.StreamReader sr = new System.IO.StreamReader(fileName_blend);
                string contents = sr.ReadToEnd();
                // This is stored on world.Projector, the projector of the world still in use.
                // newworld was built from that projector earlier.
                world.Projector.BlendMapStrings = contents;
                sr.Close();
            }
            catch (System.InvalidOperationException err)
            {
                CustomMsgBox.Show(this, err.Message.ToString(), Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            // Read Geometric forward data
            string fileName_forward;
            fileName_forward = System.IO.Path.GetDirectoryName(System.IO.Path.GetTempPath()) + "\\Geo-forward0.txt";
            try
            {
                System.IO.StreamReader sr = new System.IO.StreamReader(fileName_forward);
                string data = sr.ReadToEnd();
                sr.Close();

                System.IO.StringReader reader = new System.IO.StringReader(data);

                // Line numbers count from 1. A line that fails to parse simply leaves the earlier
                // value, or 0.0 for a point.
                int line_counter = 1;
                double[] wx = new double[0];
                double[] wy = new double[0];
                while (reader.Peek() > -1)
                {
                    string input_word = reader.ReadLine();

                    // Parse 2nd line
                    int wk_i;
                    // The count is taken only if the whole line parses as an int. Otherwise the
                    // screen keeps its default vertical count.
                    if (line_counter == 2 && int.TryParse(input_word, out wk_i))
                    {
                        newworld.Screens[0].NumOfVerticalMesh = wk_i;
                    }

                    // Parse 3nd line
                    int wk_j;
                    if (line_counter == 3 && int.TryParse(input_word, out wk_j))
                    {
                        newworld.Screens[0].NumOfHorizontalMesh = wk_j;
                        wx = new double[newworld.Screens[0].NumOfHorizontalMesh * newworld.Screens[0].NumOfVerticalMesh];
                        wy = new double[newworld.Screens[0].NumOfHorizontalMesh * newworld.Screens[0].NumOfVerticalMesh];
                    }

                    // Parse 4th line(Horizontal resolution)
                    int wk_width;
                    if (line_counter == 4 && int.TryParse(input_word, out wk_width))
                    {
                        newworld.Projector.HorizontalResolution = wk_width;
                    }

                    // Parse 5th line(Vertical resolution)
                    int wk_height;
                    if (line_counter == 5 && int.TryParse(input_word, out wk_height))
                    {
                        newworld.Projector.VerticalResolution = wk_height;
                    }
                    
                    // parse mesh points from the 12th line on.
                    if (12 <= line_counter &&
                        line_counter < 12 +(newworld.Screens[0].NumOfHorizontalMesh) * (newworld.Screens[0].NumOfVerticalMesh))
                    {
                        // Called once for each mesh-point line read.
                        newworld.Screens[0].CalculateResultMesh3D();

                        // parse wx,wy
                        string[] values = input_word.Split('\t');
                        double wx_num, wy_num;
                        // A line needs at least two tab-separated numbers. A shorter or
                        // non-numeric line leaves that point at 0.0, 0.0.
                        if (2 <= values.Length && double.TryParse(values[0], out wx_num) && double.TryParse(values[1], out wy_num))
                        {
                            wx[line_counter - 12] = wx_num;
                            wy[line_counter - 12] = wy_num;
                        }

                    }
                    line_counter++;
                }

                // First pass: the coarse hard points are taken from every fourth mesh row and
                // column. With 17 by 9 that is 5 by 3 points. For example, j=1 and i=2 reads mesh
                // index 1*4*17+8=76 and stores it as hard point 7. These are set in FourPoint mode
                // with no limit.
                for (int j = 0; j < (newworld.Screens[0].NumOfVerticalMesh -1) / 4 + 1; j += 1)
                {
                    for (int i = 0; i < (newworld.Screens[0].NumOfHorizontalMesh - 1) / 4 + 1; i++)
                    {
                        // iIdx and j*4 give the sampled column and row in the full mesh. dIdx
                        // numbers the coarse points row by row.
                        int iIdx = i * 4;
                        int nIdx = j * 4 * newworld.Screens[0].NumOfHorizontalMesh + iIdx;
                        int dIdx = j * ((newworld.Screens[0].NumOfHorizontalMesh - 1) / 4 + 1) + i;

                        PointGDI pg = new PointGDI(wx[nIdx], wy[nIdx]);
                        Point2D p2d = projector.ConvertPointGDITo2D(pg);

                        newworld.Screens[0].DesiredHardPoints2DSet(dIdx, p2d, EditMode.FourPoint, newworld.Projector, newworld.Projector, LimitterMode.NoLimit);
                    }
                }
                // The mesh is recalculated from the coarse points before the second pass writes
                // every point.
                newworld.Screens[0].CalculateResultMesh3D();

                // Convert GDI → 2D
                for (int j = 0; j < newworld.Screens[0].NumOfVerticalMesh; j += 1)
                {
                    for (int i = 0; i < newworld.Screens[0].NumOfHorizontalMesh; i++)
                    {
                        // Second pass: every mesh point is written from the row-major arrays.
                        // Index i + j*H matches the order the lines were read in.
                        int d1Idx = i + j * newworld.Screens[0].NumOfHorizontalMesh;

                        PointGDI pg = new PointGDI(wx[d1Idx], wy[d1Idx]);
                        Point2D p2d = projector.ConvertPointGDITo2D(pg);

                         // Pixel (GDI) coordinates from the file are turned into 2D points by the
                         // projector field before they are stored.
                         newworld.Screens[0].DesiredHardPoints2DSetAtMeshMode(d1Idx, p2d);
                    }
                }
            }
            catch (System.InvalidOperationException err)
            {
                CustomMsgBox.Show(this, err.Message.ToString(), Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            // Calc mesh
            newworld.Screens[0].CalculateResultMesh3D();

            // As in ShowLoadWarpMap, the swap only happens when a world exists, and true is
            // returned either way.
            if (world != null)
            {
                // Import the new world
                world = newworld;
                // Change Edit mode to previous mode
                world.EditMode = edit_mode;
                // Change View mode to previous mode
                world.ViewMode = view_mode;
                // Change Limit mode to previous mode
                world.LimitterMode = limitMode;


                // The screen was just set to a CoarseGridScreen, so this chain gives 7 here.
                string typeName = world.Screens[0].GetType().Name;

                if (typeName == "FlatScreen")
                {
                    screen_type = 0;
                }
                else if (typeName == "HorizontalCylindricalScreen")
                {
                    screen_type = 1;
                }
                else if (typeName == "VerticalCylindricalScreen")
                {
                    screen_type = 2;
                }
                else if (typeName == "SphericalScreen")
                {
                    screen_type = 3;
                }
                else if (typeName == "ToricScreen")
                {
                    screen_type = 4;
                }
                else if (typeName == "HorizontalFoldedScreen")
                {
                    screen_type = 5;
                }
                else if (typeName == "VerticalFoldedScreen")
                {
                    screen_type = 6;
                }
                else if (typeName == "CoarseGridScreen")
                {
                    screen_type = 7;
                }
                else
                {
                    screen_type = 0;
                }

                // Unlike ShowLoadWarpMap, this turns blend-map editing on.
                // UpdateMenu_BlendMapEditMode then locks the controls to the coarse grid, Small
                // view and mesh editing set just above.
                world.Projector.BlendMapEditMode = true;

                RefreshView(world);

                UpdateMenu_Undo(false);
                UpdateMenu_Redo(false);

                // As in ShowLoadWarpMap, the loaded world becomes snapshot 0 of a new undo chain.
                indexUndoRedo = -1;
                CreateUndoRedoData(false);

                UpdateMenu_SendWarpMap(world);

                UpdateMenu_Resolution(m_pjModelInfo.getHorizontalResolution(), m_pjModelInfo.getVerticalResolution(), m_pjModelInfo.getResolutionFlag(), m_pjModelInfo.getGeometricType());

                UpdateMenu_LensType(m_pjModelInfo.getLensType(), m_pjModelInfo.getLensTypeFlag());

                UpdateMenu_ScreenType(world.Screens[0]);

                UpdateMenu_ProjectorAngle(world.Projector.HorizontalOffset, world.Projector.VerticalOffset, world.Projector.HorizontalFieldOfViewInDegree);

                UpdateMenu_ViewMode(view_mode);

                UpdateMenu_BlendMapEditMode();

                // The edit-mode menu is refreshed here because the edit mode is forced to Mesh,
                // not kept from the old world.
                UpdateMenu_EditMode(edit_mode);

                if (bPreviewMode)
                {
                    UpdatePreview();
                }
            }
            return true;
        }

        /// <summary>
        /// Runs when the window is closing and asks the user to confirm.
        /// </summary>
        private void mainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Answering No sets Cancel, which keeps the window open. Yes lets the close go on.
            if (CustomMsgBox.Show(this, Properties.Resources.Message56,
                Properties.Resources.MainWindow_Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        ///  Keyboard buttons of the event management
        /// </summary>
        private void mainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // F1 opens help before the guard below, so it works even while the toolbar is
            // disabled, during initialization or during an FTP transfer.
            if (e.Key.ToString() == "F1")
            {
                Menu_Help_Contents(sender, e);
            }
            if (!mainToolBar1.IsEnabled || world == null || bInitializing || m_ftpRunningFlg)
            {
                return;
            }

            // Ctrl with an arrow grabs the next hard point in that direction, once a press; an
            // arrow alone moves the grabbed point a pixel (ten with Shift); I and O zoom. The
            // moves and zooms are committed as one undo step when the key is released.
            string keyName = e.Key.ToString();
            ModifierKeys modifierKeys = Keyboard.Modifiers;
            bool bShift = (modifierKeys & ModifierKeys.Shift) != 0;
            bool bControl = (modifierKeys & ModifierKeys.Control) != 0;
            bool bNewKey = IsNewKey(keyName, bShift, (modifierKeys & ModifierKeys.Alt) != 0, bControl, (modifierKeys & ModifierKeys.Windows) != 0);
            int step = bShift ? 10 : 1;
            int dx = 0, dy = 0;
            eIncrementDirection direction;
            switch (keyName)
            {
                case "Up": direction = eIncrementDirection.Up; dy = -step; break;
                case "Down": direction = eIncrementDirection.Down; dy = step; break;
                case "Left": direction = eIncrementDirection.Left; dx = -step; break;
                case "Right": direction = eIncrementDirection.Right; dx = step; break;
                case "I":
                case "O":
                    // Zoom is disabled in blend-map editing, as its menus and buttons are.
                    if (world.Projector.BlendMapEditMode)
                    {
                        return;
                    }
                    world.MoveScreen(0, 0.0, 0.0, keyName == "I" ? 0.01 : -0.01, m_pjModelInfo.getGeometricType(), world.Projector.BlendMapEditMode);
                    world.Screens[0].ReduceScreenForAllMeshIsInProjector(world.Projector, world.LimitterMode, m_pjModelInfo.getGeometricType(), world.Projector.BlendMapEditMode);
                    bKeyDown_ZoomIn = keyName == "I";
                    bKeyDown_ZoomOut = keyName == "O";
                    // After a zoom, the grabbed hard-point index is refreshed for the changed
                    // screen.
                    Controller.KeyBoardGrabbedHardPointIndexReflesh(ref world, ref keyboardGrabbedHardPointIndex);
                    KeyboardEdited();
                    e.Handled = true;
                    return;
                default:
                    return;
            }
            // Ctrl plus an arrow only changes which point is grabbed. It sets no bKeyDown flag, so
            // its key-up makes no undo snapshot.
            if (bControl)
            {
                // IsNewKey is false for auto-repeat of the same key with the same modifiers, so
                // holding Ctrl+Right advances the grab only once.
                if (bNewKey)
                {
                    Controller.KeyBoardGrabbedHardPointIndexIncrement(ref world, ref keyboardGrabbedHardPointIndex, direction);
                    bIsRenderReserved = true;
                }
            }
            else if (keyboardGrabbedHardPointIndex != null)
            {
                // With no point grabbed nothing moves, so no edit and no undo step on key-up.
                Controller.KeyBoardGrabbedHardPointMove(ref world, ref keyboardGrabbedHardPointIndex, dx, dy, m_pjModelInfo.getGeometricType(), world.Projector.BlendMapEditMode);
                bKeyDown_Up |= keyName == "Up";
                bKeyDown_Down |= keyName == "Down";
                bKeyDown_Left |= keyName == "Left";
                bKeyDown_Right |= keyName == "Right";
                KeyboardEdited();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Shared by the move and zoom paths after they change the world. The menus and hard-point
        /// cache are updated at once, while rendering is only reserved.
        /// </summary>
        private void KeyboardEdited()
        {
            // The send-warp-map menu may depend on the edited world, so it is refreshed after
            // every keyboard change.
            UpdateMenu_SendWarpMap(world);
            hardPoints.GetHardPointFromScreens(world.Screens, world.Viewport, world.EditMode);
            bIsRenderReserved = true;
            // Key-up previews delta models; the others are previewed by pjTimer, as the zoom
            // handlers reserve it.
            bIsPreviewUpdateReserved |= !m_pjModelInfo.m_bDeltaModelFlag;
            bEditFlag = true;
        }

        private void mainWindow_KeyUp(object sender, KeyEventArgs e)
        {
            // The next press of the same key is a new one.
            prevoiusKeyName = null;
            // Each of the six keys is handled on its own. A key's release commits only if its
            // KeyDown handler set its flag.
            string keys1 = e.Key.ToString();
            ModifierKeys modifierkeys = Keyboard.Modifiers;


            if (keys1 == "Up")
            {
                if (bKeyDown_Up == true)
                {
                    bKeyDown_Up = false;

                    // The increment in CreateUndoRedoData comes before the save, so a held arrow
                    // that moved many times still adds exactly one numbered snapshot.
                    CreateUndoRedoData(false);
                    if (bPreviewMode && m_pjModelInfo.m_bDeltaModelFlag)
                    {
                        UpdatePreview();
                    }
                }
            }

            if (keys1 == "Down")
            {
                if (bKeyDown_Down == true)
                {
                    bKeyDown_Down = false;

                    CreateUndoRedoData(false);
                    if (bPreviewMode && m_pjModelInfo.m_bDeltaModelFlag)
                    {
                        UpdatePreview();
                    }
                }
            }

            if (keys1 == "Left")
            {
                if (bKeyDown_Left == true)
                {
                    bKeyDown_Left = false;

                    CreateUndoRedoData(false);
                    if (bPreviewMode && m_pjModelInfo.m_bDeltaModelFlag)
                    {
                        UpdatePreview();
                    }
                }
            }

            if (keys1 == "Right")
            {
                if (bKeyDown_Right == true)
                {
                    bKeyDown_Right = false;

                    CreateUndoRedoData(false);
                    if (bPreviewMode && m_pjModelInfo.m_bDeltaModelFlag)
                    {
                        UpdatePreview();
                    }
                }
            }

            if (keys1 == "O")
            {
                if (bKeyDown_ZoomOut == true)
                {
                    bKeyDown_ZoomOut = false;

                    CreateUndoRedoData(false);
                    if (bPreviewMode && m_pjModelInfo.m_bDeltaModelFlag)
                    {
                        UpdatePreview();
                    }
                }
            }

            if (keys1 == "I")
            {
                if (bKeyDown_ZoomIn == true)
                {
                    bKeyDown_ZoomIn = false;

                    CreateUndoRedoData(false);
                    if (bPreviewMode && m_pjModelInfo.m_bDeltaModelFlag)
                    {
                        UpdatePreview();
                    }
                }
            }
        }

        /// <summary>
        /// Tells a fresh key press apart from auto-repeat by comparing against the key and
        /// modifiers stored on the previous call. It updates those stored values every time, so it
        /// must be called once per KeyDown.
        /// </summary>
        private bool IsNewKey(string keyName, bool bShift, bool bAlt, bool bControl, bool bWindows)
        {
            bool r = false;
            // Any difference counts as new: another key, or a change in Shift, Alt, Ctrl or
            // Windows while the key is held. After a key-up the stored name is null, so the first
            // press always counts as new.
            if ((prevoiusKeyName != keyName) ||
                (previousBShift != bShift) ||
                (previousBAlt != bAlt) ||
                (previousBControl != bControl) ||
                (previousBWindows != bWindows))
            {
                r = true;
            }

            // The stored values are replaced even when the press was a repeat, so each call is
            // compared with the one just before it.
            prevoiusKeyName = keyName;
            previousBShift = bShift;
            previousBAlt = bAlt;
            previousBControl = bControl;
            previousBWindows = bWindows;

            return r;
        }
    }
}
