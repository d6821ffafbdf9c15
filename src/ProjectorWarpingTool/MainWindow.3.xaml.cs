/*
 * Lets the user switch the projector's resolution or lens type and fetch a stored warp or blend
 * map from the projector. The resolution and lens menu handlers first check that the toolbar is
 * enabled, a world exists, initialization is over and the choice differs from the current one.
 * They then call ChangeResolution or ChangeLensType. Those methods ask before discarding unsaved
 * edits, copy geometry from a ProjectorDatabase entry into m_pjModelInfo, rebuild ProjectorSetting
 * and World while keeping the edit, view and limiter modes, and reset undo history and menus. The
 * load handlers confirm with the user and start ftp_DoWork on a new BackgroundWorker with an
 * ArrayList command; each handler attaches its own completion handler, sets m_ftpRunningFlg, shows
 * a SendingMsg and disables this window.
 */
using ProjectorCommon;
using System;
using System.Windows;
using System.Windows.Controls;

using WarpMapMaker2;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Collections;
using System.ComponentModel;
using System.Windows.Interop;

namespace ProjectorWarpingTool
{
    public partial class MainWindow : Window
    {
        #region "Change resolution & lens type"
        /// <summary>
        /// Returns false when the user declines to discard edits or when m_pjModelInfo is null, and
        /// true on every other path. With blendMapEditMode true, it only rewrites the geometry in
        /// m_pjModelInfo and returns before touching the world, undo history or menus. The
        /// resolution arguments only select the database entry. The values stored afterwards come
        /// from that entry, so the resulting resolution is whatever the entry holds.
        /// </summary>
        bool ChangeResolution(int HorizontalResolution, int VerticalResolution, bool blendMapEditMode)
        {
            // Stays false on both early exits, so callers can tell a declined or impossible change
            // from a completed one.
            bool retValue = false;

            // The discard prompt appears only when there are unsaved edits and no data load is in
            // progress (bLoadData). During a load, existing edits are dropped without asking.
            if (this.bEditFlag != false && !bLoadData)
            {
                // Answering No leaves the edit flag, hard point selections and world exactly as
                // they were.
                if (CustomMsgBox.Show(this, Properties.Resources.Message1, Properties.Resources.MainWindow_Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    return retValue;
            }
            // The edit flag is cleared and the selections below are dropped before the null check.
            // So even the m_pjModelInfo == null exit leaves no unsaved-edit state or selected hard
            // points behind.
            this.bEditFlag = false;

            // Destroy all hard point indexes.
            this.subHardPointIndexes.Clear();

            // Cleared on every path past the prompt, including the blend-map path where the world
            // is kept, so no keyboard-grabbed point survives a resolution change.
            this.keyboardGrabbedHardPointIndex = null;

            // Without model info there is nothing to query the database with, so the method fails
            // with false after the selection state has already been reset.
            if (m_pjModelInfo == null)
            {
                return retValue;
            }

            // The current modes are captured before this.world is discarded and are reapplied to
            // the new world, so the user stays in the same edit, view and limiter mode after the
            // change. This dereferences this.world, which every handler in this file checks for
            // null before calling.
            WarpMapMaker2.EditMode editmode = this.world.EditMode;
            WarpMapMaker2.ViewMode viewmode = this.world.ViewMode;
            WarpMapMaker2.LimitterMode limittermode = this.world.LimitterMode;

            // A fresh database object is created for each change; only the entry chosen by the
            // query below is read from it.
            ProjectorDatabase pjDatabase = new ProjectorDatabase();
            // The entry is keyed by the current geometric type, lens type and warp map version
            // together with the requested resolution. Only the resolution changes here; lens and
            // version stay as they are in m_pjModelInfo.
            int databaseID = pjDatabase.ConvertQueryToDatabaseID(m_pjModelInfo.getGeometricType(), HorizontalResolution, VerticalResolution, m_pjModelInfo.getLensType(), m_pjModelInfo.getWarpMapVersion());
            // Resolution, offsets and field of view are all copied from the same database entry,
            // so they always describe one consistent configuration.
            m_pjModelInfo.setHorizontalResolution(pjDatabase.Database[databaseID].HorizontalResolution);
            m_pjModelInfo.setVerticalResilution(pjDatabase.Database[databaseID].VerticalResolution);
            m_pjModelInfo.setHorizontalOffset(pjDatabase.Database[databaseID].HorizontalOffset);
            m_pjModelInfo.setVerticalOffset(pjDatabase.Database[databaseID].VerticalOffset);
            // The field of view is stored rounded to a whole number. Math.Round uses
            // round-half-to-even, so 42.6 becomes 43, 42.5 becomes 42, and 43.5 becomes 44.
            m_pjModelInfo.setFieldOfView(Math.Round(pjDatabase.Database[databaseID].FieldOfView));

            // The wide and tele fields of view are stored unrounded, unlike the main field of view
            // above.
            m_pjModelInfo.setFieldOfViewWide(pjDatabase.Database[databaseID].FieldOfViewWide);
            m_pjModelInfo.setFieldOfViewTele(pjDatabase.Database[databaseID].FieldOfViewTele);

            // In blend-map edit mode, only the model info is updated. The world, undo history,
            // screen type and menus are left unchanged, and the method still reports success.
            if (blendMapEditMode == true)
                return true;

            // Past the early return blendMapEditMode is necessarily false, so the ProjectorSetting
            // built next always receives false for that argument. Its last argument is an empty
            // string.
            this.world = null;
            this.projector = new ProjectorSetting(m_pjModelInfo.getHorizontalResolution(), m_pjModelInfo.getVerticalResolution(), m_pjModelInfo.getHorizontalOffset(),
                m_pjModelInfo.getVerticalOffset(), m_pjModelInfo.getFieldOfView(), m_pjModelInfo.getLensType(), m_pjModelInfo.getGeometricType(), blendMapEditMode, m_pjModelInfo.getProjectorModelType(), m_pjModelInfo.getWarpMapVersion(), "");
            // The new World is built from the rebuilt projector setting, so it reflects the
            // database geometry just stored in m_pjModelInfo.
            this.world = new World(this.projector);

            // A new expression never yields null, so this block runs whenever the World
            // constructor returns normally.
            if (this.world != null)
            {
                this.world.EditMode = editmode;
                this.world.ViewMode = viewmode;
                this.world.LimitterMode = limittermode;

                // screen_type is derived from the runtime class name of the first screen only. For
                // example, a ToricScreen gives 4 and a CoarseGridScreen gives 7. Any class name
                // not listed falls back to 0, the same value as FlatScreen.
                String ClassName = this.world.Screens[0].GetType().Name;
                if (ClassName == "FlatScreen")
                    screen_type = 0;
                else if (ClassName == "HorizontalCylindricalScreen")
                    screen_type = 1;
                else if (ClassName == "VerticalCylindricalScreen")
                    screen_type = 2;
                else if (ClassName == "SphericalScreen")
                    screen_type = 3;
                else if (ClassName == "ToricScreen")
                    screen_type = 4;
                else if (ClassName == "HorizontalFoldedScreen")
                    screen_type = 5;
                else if (ClassName == "VerticalFoldedScreen")
                    screen_type = 6;
                else if (ClassName == "CoarseGridScreen")
                    screen_type = 7;
                else
                    screen_type = 0;

                // The view is redrawn from the new world before the menus are resynchronised, so
                // the menus describe what is already on screen.
                RefreshView(this.world);

                // Undo and redo are disabled and the index is reset to -1 before
                // CreateUndoRedoData(false) runs against the new world. This way no history
                // position from the discarded world carries over.
                this.UpdateMenu_Undo(false);
                this.UpdateMenu_Redo(false);

                this.indexUndoRedo = -1;
                this.CreateUndoRedoData(false);

                // The send-warp-map menu state is recomputed from the new world, not from the old
                // one.
                this.UpdateMenu_SendWarpMap(this.world);

                this.UpdateLabel_SelectProjector(m_pjModelInfo.getIPaddress(), m_pjModelInfo.getProjectorName());

                // Resolution and lens menus are driven from m_pjModelInfo, while the
                // projector-angle menu reads offsets and horizontal field of view back from
                // this.world.Projector, which was built from the same values.
                this.UpdateMenu_Resolution(m_pjModelInfo.getHorizontalResolution(), m_pjModelInfo.getVerticalResolution(), m_pjModelInfo.getResolutionFlag(), m_pjModelInfo.getGeometricType());
                this.UpdateMenu_LensType(m_pjModelInfo.getLensType(), m_pjModelInfo.getLensTypeFlag());
                this.UpdateMenu_ScreenType(this.world.Screens[0]);
                this.UpdateMenu_ProjectorAngle(this.world.Projector.HorizontalOffset, this.world.Projector.VerticalOffset, this.world.Projector.HorizontalFieldOfViewInDegree);
                this.UpdateMenu_ViewMode(this.world.ViewMode);
                this.UpdateMenu_EditMode(this.world.EditMode);

                // The preview is refreshed only when preview mode is on; otherwise it stays stale
                // until preview is next shown.
                if (this.bPreviewMode == true)
                {
                    this.UpdatePreview();
                }
            }

            // Reached on every path that rebuilds the world, so a completed change always returns
            // true.
            retValue = true;
            return retValue;
        }
        #endregion
        #region "Change Event"
        /// <summary>
        /// Each resolution handler ignores the click while the toolbar is disabled, no world exists
        /// or initialization is running. It also ignores the click when the world's projector
        /// already has the target resolution, which avoids a needless rebuild and a discard prompt.
        /// </summary>
        private void Menu_Projector_Resolution_1024x768(object sender, RoutedEventArgs e)
        {
            if (mainToolBar1.IsEnabled == false)
            {
                return;
            }

            if (this.world == null)
            {
                return;
            }

            if (this.bInitializing != false)
            {
                return;
            }

            // The comparison uses the live world's projector, not m_pjModelInfo. Clicking 1024x768
            // while the world is already 1024x768 does nothing at all.
            if (this.world.Projector.HorizontalResolution == 1024 && this.world.Projector.VerticalResolution == 768)
                return;

            // The return value is ignored. The menu is resynchronised below in every case.
            ChangeResolution(1024, 768, false);

            // This runs even when ChangeResolution returned false. For example, from 1280x800,
            // clicking 1024x768 and answering No redraws the menu for 1280x800, undoing the
            // checkmark the click may have moved.
            this.UpdateMenu_Resolution(m_pjModelInfo.getHorizontalResolution(), m_pjModelInfo.getVerticalResolution(), m_pjModelInfo.getResolutionFlag(), m_pjModelInfo.getGeometricType());
        }

        /// <summary>
        /// Same guards and flow as the 1024x768 handler, with 1280x800 as the target.
        /// </summary>
        private void Menu_Projector_Resolution_1280x800(object sender, RoutedEventArgs e)
        {
            if (mainToolBar1.IsEnabled == false)
            {
                return;
            }

            if (this.world == null)
            {
                return;
            }

            if (this.bInitializing != false)
            {
                return;
            }

            if (this.world.Projector.HorizontalResolution == 1280 && this.world.Projector.VerticalResolution == 800)
                return;

            ChangeResolution(1280, 800, false);

            this.UpdateMenu_Resolution(m_pjModelInfo.getHorizontalResolution(), m_pjModelInfo.getVerticalResolution(), m_pjModelInfo.getResolutionFlag(), m_pjModelInfo.getGeometricType());
        }

        /// <summary>
        /// Same guards and flow as the 1024x768 handler, with 1920x1200 as the target.
        /// </summary>
        private void Menu_Projector_Resolution_1920x1200(object sender, RoutedEventArgs e)
        {
            if (mainToolBar1.IsEnabled == false)
            {
                return;
            }

            if (this.world == null)
            {
                return;
            }

            if (this.bInitializing != false)
            {
                return;
            }

            if (this.world.Projector.HorizontalResolution == 1920 && this.world.Projector.VerticalResolution == 1200)
                return;

            ChangeResolution(1920, 1200, false);

            this.UpdateMenu_Resolution(m_pjModelInfo.getHorizontalResolution(), m_pjModelInfo.getVerticalResolution(), m_pjModelInfo.getResolutionFlag(), m_pjModelInfo.getGeometricType());
        }
        /// <summary>
        /// Same guards and flow as the 1024x768 handler, with 1920x1080 as the target.
        /// </summary>
        private void Menu_Projector_Resolution_1920x1080(object sender, RoutedEventArgs e)
        {
            if (mainToolBar1.IsEnabled == false)
            {
                return;
            }

            if (this.world == null)
            {
                return;
            }

            if (this.bInitializing != false)
            {
                return;
            }

            if (this.world.Projector.HorizontalResolution == 1920 && this.world.Projector.VerticalResolution == 1080)
                return;

            ChangeResolution(1920, 1080, false);

            this.UpdateMenu_Resolution(m_pjModelInfo.getHorizontalResolution(), m_pjModelInfo.getVerticalResolution(), m_pjModelInfo.getResolutionFlag(), m_pjModelInfo.getGeometricType());
        }

        /// <summary>
        /// Works like ChangeResolution, but keeps the current resolution and changes only the
        /// lens-dependent values: offsets, fields of view, lens type and projector model type.
        /// Returns false if the user declines the discard prompt or m_pjModelInfo is null, and true
        /// otherwise. With blendMapEditMode true, it stops after updating the model info.
        /// </summary>
        bool ChangeLensType(int lensType, bool blendMapEditMode)
        {
            bool retValue = false;

            // The same discard prompt rule as ChangeResolution applies: asked only when edits are
            // unsaved and no data load is running.
            if (this.bEditFlag != false && !bLoadData)
            {
                if (CustomMsgBox.Show(this, Properties.Resources.Message1, Properties.Resources.MainWindow_Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    return retValue;
            }
            // The edit flag and selections are cleared before the null check, as in
            // ChangeResolution, so a failed change still drops them.
            this.bEditFlag = false;

            this.subHardPointIndexes.Clear();

            this.keyboardGrabbedHardPointIndex = null;

            if (m_pjModelInfo == null)
            {
                return retValue;
            }

            // Modes are taken from the world before it is replaced and reapplied afterwards.
            WarpMapMaker2.EditMode editmode = this.world.EditMode;
            WarpMapMaker2.ViewMode viewmode = this.world.ViewMode;
            WarpMapMaker2.LimitterMode limittermode = this.world.LimitterMode;

            ProjectorDatabase pjDatabase = new ProjectorDatabase();
            // Resolution is read from m_pjModelInfo, not from the world, and is left untouched.
            // Only the lens type in the query differs from the stored configuration.
            int horizontalResolution = m_pjModelInfo.getHorizontalResolution();
            int verticalResolution = m_pjModelInfo.getVerticalResolution();
            int databaseID = pjDatabase.ConvertQueryToDatabaseID(m_pjModelInfo.getGeometricType(), horizontalResolution, verticalResolution, lensType, m_pjModelInfo.getWarpMapVersion());
            // Unlike ChangeResolution, the resolution is not rewritten here; only offsets and
            // fields of view come from the new entry.
            m_pjModelInfo.setHorizontalOffset(pjDatabase.Database[databaseID].HorizontalOffset);
            m_pjModelInfo.setVerticalOffset(pjDatabase.Database[databaseID].VerticalOffset);
            m_pjModelInfo.setFieldOfView(Math.Round(pjDatabase.Database[databaseID].FieldOfView));

            m_pjModelInfo.setFieldOfViewWide(pjDatabase.Database[databaseID].FieldOfViewWide);
            m_pjModelInfo.setFieldOfViewTele(pjDatabase.Database[databaseID].FieldOfViewTele);

            // The lens type is stored from the argument after the lookup, so the query above
            // already used the new value while m_pjModelInfo still held the old one.
            m_pjModelInfo.setLensType(lensType);

            // The projector model type follows the lens code: 0 gives model type 0, and any other
            // code gives -1. For example, the Fixed handler passes 0 and gets 0, while USL901
            // passes 1 or 17 and gets -1.
            if (lensType == 0)
            {
                m_pjModelInfo.setProjectorModelType(0);
            }
            else
            {
                m_pjModelInfo.setProjectorModelType(-1);
            }

            // In blend-map edit mode, the model info now carries the new lens, but the world is
            // left as it was.
            if (blendMapEditMode == true)
                return true;

            // The world is replaced by one built from the updated model info, with
            // blendMapEditMode necessarily false at this point.
            this.world = null;
            this.projector = new ProjectorSetting(m_pjModelInfo.getHorizontalResolution(), m_pjModelInfo.getVerticalResolution(), m_pjModelInfo.getHorizontalOffset(),
                m_pjModelInfo.getVerticalOffset(), m_pjModelInfo.getFieldOfView(), m_pjModelInfo.getLensType(), m_pjModelInfo.getGeometricType(), blendMapEditMode, m_pjModelInfo.getProjectorModelType(), m_pjModelInfo.getWarpMapVersion(), "");

            this.world = new World(this.projector);

            if (this.world != null)
            {
                this.world.EditMode = editmode;
                this.world.ViewMode = viewmode;
                this.world.LimitterMode = limittermode;

                // The same class-name mapping as in ChangeResolution; unknown screen classes fall
                // back to 0.
                String ClassName = this.world.Screens[0].GetType().Name;
                if (ClassName == "FlatScreen")
                    screen_type = 0;
                else if (ClassName == "HorizontalCylindricalScreen")
                    screen_type = 1;
                else if (ClassName == "VerticalCylindricalScreen")
                    screen_type = 2;
                else if (ClassName == "SphericalScreen")
                    screen_type = 3;
                else if (ClassName == "ToricScreen")
                    screen_type = 4;
                else if (ClassName == "HorizontalFoldedScreen")
                    screen_type = 5;
                else if (ClassName == "VerticalFoldedScreen")
                    screen_type = 6;
                else if (ClassName == "CoarseGridScreen")
                    screen_type = 7;
                else
                    screen_type = 0;

                RefreshView(this.world);

                // History is reset for the new world in the same order as in ChangeResolution:
                // menus disabled, index to -1, then CreateUndoRedoData(false).
                this.UpdateMenu_Undo(false);
                this.UpdateMenu_Redo(false);

                this.indexUndoRedo = -1;
                this.CreateUndoRedoData(false);

                this.UpdateMenu_SendWarpMap(this.world);
                this.UpdateLabel_SelectProjector(m_pjModelInfo.getIPaddress(), m_pjModelInfo.getProjectorName());


                this.UpdateMenu_Resolution(m_pjModelInfo.getHorizontalResolution(), m_pjModelInfo.getVerticalResolution(), m_pjModelInfo.getResolutionFlag(), m_pjModelInfo.getGeometricType());
                this.UpdateMenu_LensType(m_pjModelInfo.getLensType(), m_pjModelInfo.getLensTypeFlag());
                this.UpdateMenu_ScreenType(this.world.Screens[0]);
                this.UpdateMenu_ProjectorAngle(this.world.Projector.HorizontalOffset, this.world.Projector.VerticalOffset, this.world.Projector.HorizontalFieldOfViewInDegree);
                this.UpdateMenu_ViewMode(this.world.ViewMode);
                this.UpdateMenu_EditMode(this.world.EditMode);

                if (this.bPreviewMode == true)
                {
                    this.UpdatePreview();
                }

                // Set only inside the block. Since a new expression cannot be null, the block
                // always runs, and the result matches ChangeResolution.
                retValue = true;
            }

            return retValue;
        }
        /// <summary>
        /// Each 900-series lens handler picks its code from the geometric type. Type 0 uses one
        /// code and any other type uses that code plus 16. For example, USL901 passes 1 or 17,
        /// ML904 passes 5 or 21, and FL900 passes 8 or 24. A handler returns early when the stored
        /// lens type already equals the chosen code.
        /// </summary>
        private void Menu_Projector_LensType_USL901(object sender, RoutedEventArgs e)
        {
            if (mainToolBar1.IsEnabled == false)
            {
                return;
            }

            if (this.world == null)
            {
                return;
            }

            if (this.bInitializing != false)
            {
                return;
            }

            // m_pjModelInfo is read here before ChangeLensType gets to its own null check.
            if (m_pjModelInfo.getGeometricType() == 0)
            {
                if (m_pjModelInfo.getLensType() == 1)
                    return;

                ChangeLensType(1, false);
            }
            else
            {
                if (m_pjModelInfo.getLensType() == 17)
                    return;

                ChangeLensType(17, false);
            }
            // The lens menu is redrawn even when the change was declined or skipped, so it always
            // shows the stored lens type.
            this.UpdateMenu_LensType(m_pjModelInfo.getLensType(), m_pjModelInfo.getLensTypeFlag());
        }

        /// <summary>
        /// Uses code 2 for geometric type 0, otherwise 18.
        /// </summary>
        private void Menu_Projector_LensType_SL902(object sender, RoutedEventArgs e)
        {
            if (mainToolBar1.IsEnabled == false)
            {
                return;
            }

            if (this.world == null)
            {
                return;
            }

            if (this.bInitializing != false)
            {
                return;
            }

            if (m_pjModelInfo.getGeometricType() == 0)
            {
                if (m_pjModelInfo.getLensType() == 2)
                    return;

                ChangeLensType(2, false);
            }
            else
            {
                if (m_pjModelInfo.getLensType() == 18)
                    return;

                ChangeLensType(18, false);
            }
            this.UpdateMenu_LensType(m_pjModelInfo.getLensType(), m_pjModelInfo.getLensTypeFlag());
        }
        /// <summary>
        /// Uses code 3 for geometric type 0, otherwise 19.
        /// </summary>
        private void Menu_Projector_LensType_SD903X(object sender, RoutedEventArgs e)
        {
            if (mainToolBar1.IsEnabled == false)
            {
                return;
            }

            if (this.world == null)
            {
                return;
            }

            if (this.bInitializing != false)
            {
                return;
            }

            if (m_pjModelInfo.getGeometricType() == 0)
            {
                if (m_pjModelInfo.getLensType() == 3)
                    return;

                ChangeLensType(3, false);
            }
            else
            {
                if (m_pjModelInfo.getLensType() == 19)
                    return;

                ChangeLensType(19, false);
            }
            this.UpdateMenu_LensType(m_pjModelInfo.getLensType(), m_pjModelInfo.getLensTypeFlag());
        }
        /// <summary>
        /// Uses code 5 for geometric type 0, otherwise 21; code 4 is not used by any 900-series
        /// handler.
        /// </summary>
        private void Menu_Projector_LensType_ML904(object sender, RoutedEventArgs e)
        {
            if (mainToolBar1.IsEnabled == false)
            {
                return;
            }

            if (this.world == null)
            {
                return;
            }

            if (this.bInitializing != false)
            {
                return;
            }

            if (m_pjModelInfo.getGeometricType() == 0)
            {
                if (m_pjModelInfo.getLensType() == 5)
                    return;

                ChangeLensType(5, false);
            }
            else
            {
                if (m_pjModelInfo.getLensType() == 21)
                    return;

                ChangeLensType(21, false);
            }
            this.UpdateMenu_LensType(m_pjModelInfo.getLensType(), m_pjModelInfo.getLensTypeFlag());
        }
        /// <summary>
        /// Uses code 6 for geometric type 0, otherwise 22.
        /// </summary>
        private void Menu_Projector_LensType_LL905(object sender, RoutedEventArgs e)
        {
            if (mainToolBar1.IsEnabled == false)
            {
                return;
            }

            if (this.world == null)
            {
                return;
            }

            if (this.bInitializing != false)
            {
                return;
            }

            if (m_pjModelInfo.getGeometricType() == 0)
            {
                if (m_pjModelInfo.getLensType() == 6)
                    return;

                ChangeLensType(6, false);
            }
            else
            {
                if (m_pjModelInfo.getLensType() == 22)
                    return;

                ChangeLensType(22, false);
            }
            this.UpdateMenu_LensType(m_pjModelInfo.getLensType(), m_pjModelInfo.getLensTypeFlag());
        }
        /// <summary>
        /// Uses code 7 for geometric type 0, otherwise 23.
        /// </summary>
        private void Menu_Projector_LensType_UL906(object sender, RoutedEventArgs e)
        {
            if (mainToolBar1.IsEnabled == false)
            {
                return;
            }

            if (this.world == null)
            {
                return;
            }

            if (this.bInitializing != false)
            {
                return;
            }

            if (m_pjModelInfo.getGeometricType() == 0)
            {
                if (m_pjModelInfo.getLensType() == 7)
                    return;

                ChangeLensType(7, false);
            }
            else
            {
                if (m_pjModelInfo.getLensType() == 23)
                    return;

                ChangeLensType(23, false);
            }
            this.UpdateMenu_LensType(m_pjModelInfo.getLensType(), m_pjModelInfo.getLensTypeFlag());
        }
        /// <summary>
        /// Uses code 8 for geometric type 0, otherwise 24.
        /// </summary>
        private void Menu_Projector_LensType_FL900(object sender, RoutedEventArgs e)
        {
            if (mainToolBar1.IsEnabled == false)
            {
                return;
            }

            if (this.world == null)
            {
                return;
            }

            if (this.bInitializing != false)
            {
                return;
            }

            if (m_pjModelInfo.getGeometricType() == 0)
            {
                if (m_pjModelInfo.getLensType() == 8)
                    return;

                ChangeLensType(8, false);
            }
            else
            {
                if (m_pjModelInfo.getLensType() == 24)
                    return;

                ChangeLensType(24, false);
            }
            this.UpdateMenu_LensType(m_pjModelInfo.getLensType(), m_pjModelInfo.getLensTypeFlag());
        }
        /// <summary>
        /// The 700-series handlers pass one fixed code regardless of geometric type. These codes
        /// overlap the 900-series codes for type 0. For example, SL712 and USL901 both pass 1 with
        /// geometric type 0, and LL704 and SD903X both pass 3, so the same lens type is stored by
        /// either menu item.
        /// </summary>
        private void Menu_Projector_LensType_SL712(object sender, RoutedEventArgs e)
        {
            if (mainToolBar1.IsEnabled == false)
            {
                return;
            }

            if (this.world == null)
            {
                return;
            }

            if (this.bInitializing != false)
            {
                return;
            }

            if (m_pjModelInfo.getLensType() == 1)
                return;

            ChangeLensType(1, false);
            // The lens menu is redrawn from the stored value whether or not the change went
            // through.
            this.UpdateMenu_LensType(m_pjModelInfo.getLensType(), m_pjModelInfo.getLensTypeFlag());
        }

        /// <summary>
        /// Passes lens code 2 regardless of geometric type.
        /// </summary>
        private void Menu_Projector_LensType_ML713(object sender, RoutedEventArgs e)
        {
            if (mainToolBar1.IsEnabled == false)
            {
                return;
            }

            if (this.world == null)
            {
                return;
            }

            if (this.bInitializing != false)
            {
                return;
            }

            if (m_pjModelInfo.getLensType() == 2)
                return;

            ChangeLensType(2, false);
            this.UpdateMenu_LensType(m_pjModelInfo.getLensType(), m_pjModelInfo.getLensTypeFlag());
        }
        /// <summary>
        /// Passes lens code 3 regardless of geometric type.
        /// </summary>
        private void Menu_Projector_LensType_LL704(object sender, RoutedEventArgs e)
        {
            if (mainToolBar1.IsEnabled == false)
            {
                return;
            }

            if (this.world == null)
            {
                return;
            }

            if (this.bInitializing != false)
            {
                return;
            }

            if (m_pjModelInfo.getLensType() == 3)
                return;

            ChangeLensType(3, false);
            this.UpdateMenu_LensType(m_pjModelInfo.getLensType(), m_pjModelInfo.getLensTypeFlag());
        }
        /// <summary>
        /// Passes lens code 4 regardless of geometric type.
        /// </summary>
        private void Menu_Projector_LensType_UL705(object sender, RoutedEventArgs e)
        {
            if (mainToolBar1.IsEnabled == false)
            {
                return;
            }

            if (this.world == null)
            {
                return;
            }

            if (this.bInitializing != false)
            {
                return;
            }

            if (m_pjModelInfo.getLensType() == 4)
                return;

            ChangeLensType(4, false);
            this.UpdateMenu_LensType(m_pjModelInfo.getLensType(), m_pjModelInfo.getLensTypeFlag());
        }
        /// <summary>
        /// Passes lens code 5 regardless of geometric type.
        /// </summary>
        private void Menu_Projector_LensType_FL701(object sender, RoutedEventArgs e)
        {
            if (mainToolBar1.IsEnabled == false)
            {
                return;
            }

            if (this.world == null)
            {
                return;
            }

            if (this.bInitializing != false)
            {
                return;
            }

            if (m_pjModelInfo.getLensType() == 5)
                return;

            ChangeLensType(5, false);
            this.UpdateMenu_LensType(m_pjModelInfo.getLensType(), m_pjModelInfo.getLensTypeFlag());
        }
        /// <summary>
        /// Passes lens code 6 regardless of geometric type.
        /// </summary>
        private void Menu_Projector_LensType_FL710(object sender, RoutedEventArgs e)
        {
            if (mainToolBar1.IsEnabled == false)
            {
                return;
            }

            if (this.world == null)
            {
                return;
            }

            if (this.bInitializing != false)
            {
                return;
            }

            if (m_pjModelInfo.getLensType() == 6)
                return;

            ChangeLensType(6, false);
            this.UpdateMenu_LensType(m_pjModelInfo.getLensType(), m_pjModelInfo.getLensTypeFlag());
        }
        /// <summary>
        /// Passes lens code 7 regardless of geometric type.
        /// </summary>
        private void Menu_Projector_LensType_USL701(object sender, RoutedEventArgs e)
        {
            if (mainToolBar1.IsEnabled == false)
            {
                return;
            }

            if (this.world == null)
            {
                return;
            }

            if (this.bInitializing != false)
            {
                return;
            }

            if (m_pjModelInfo.getLensType() == 7)
                return;

            ChangeLensType(7, false);
            this.UpdateMenu_LensType(m_pjModelInfo.getLensType(), m_pjModelInfo.getLensTypeFlag());
        }
        /// <summary>
        /// Selects lens code 0, which is also the only code for which ChangeLensType sets projector
        /// model type 0.
        /// </summary>
        private void Menu_Projector_LensType_Fixed(object sender, RoutedEventArgs e)
        {
            if (mainToolBar1.IsEnabled == false)
            {
                return;
            }

            if (this.world == null)
            {
                return;
            }

            if (this.bInitializing != false)
            {
                return;
            }

            if (m_pjModelInfo.getLensType() == 0)
                return;

            ChangeLensType(0, false);
            this.UpdateMenu_LensType(m_pjModelInfo.getLensType(), m_pjModelInfo.getLensTypeFlag());
        }
        #endregion

        #region "Load Warp Map"
        /// <summary>
        /// Requests the first stored warp map from the projector. It uses the same guards as the
        /// menu handlers, and also refuses to start while another transfer is running
        /// (m_ftpRunningFlg). After the user confirms, the work runs on a background thread while
        /// this window is disabled.
        /// </summary>
        private void Menu_Projector_Load_Warp1(object sender, RoutedEventArgs e)
        {
            if (mainToolBar1.IsEnabled == false)
            {
                return;
            }

            if (this.world == null)
            {
                return;
            }

            if (this.bInitializing != false)
            {
                return;
            }

            // Blocks a second transfer while one is still running. Every load handler in this file
            // sets the flag when it starts one.
            if (this.m_ftpRunningFlg != false)
            {
                return;
            }

            // Answering No returns before any worker is created or the preview timer is touched.
            if (CustomMsgBox.Show(this, Properties.Resources.Message4, Properties.Resources.MainWindow_Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }

            // A new worker is created for each request, so only this request's completion handler
            // is attached to it.
            this.m_backgroundWorker = new BackgroundWorker();
            this.m_backgroundWorker.WorkerReportsProgress = true;
            this.m_backgroundWorker.WorkerSupportsCancellation = true;
            // All load commands share ftp_DoWork, which receives the command list built below;
            // only the completion handler differs per command.
            this.m_backgroundWorker.DoWork += new DoWorkEventHandler(ftp_DoWork);
            this.m_backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ftp_RunWorkerCompleted_LoadWarp1);

            // The preview timer is stopped only if preview mode is on and the timer is running. It
            // is not restarted anywhere in this handler.
            if (this.bPreviewMode != false)
            {
                if (this.pjTimer.IsEnabled != false)
                {
                    this.pjTimer.Stop();
                }
            }

            // The worker argument has three positions: index 0 is the command name, index 1 is the
            // projector IP address, and index 2 is the geometric type as a string.
            ArrayList sendDataLoadWarp1 = new ArrayList();
            sendDataLoadWarp1.Add("WarpMap_Load1");
            sendDataLoadWarp1.Add(m_pjModelInfo.getIPaddress());
            sendDataLoadWarp1.Add(m_pjModelInfo.getGeometricType().ToString());

            // The worker starts before the flag and dialog are set up. RunWorkerCompleted is
            // raised back on this UI thread, though, so it cannot run until this handler has
            // finished those steps.
            this.m_backgroundWorker.RunWorkerAsync(sendDataLoadWarp1);

            this.m_ftpRunningFlg = true;

            // The progress dialog is owned by this window so it stays with it, and it shows the
            // loading message while the transfer runs.
            this.sendingMsg = new SendingMsg();
            this.sendingMsg.Owner = this;
            this.sendingMsg.labelMessage.Content = Properties.Resources.Message_Loading;
            this.sendingMsg.Show();
            // Disabling the whole window blocks further menu and toolbar input until something
            // re-enables it.
            this.IsEnabled = false;
        }
        /// <summary>
        /// Same flow as the first warp map load, with its own confirmation message, command name
        /// "WarpMap_Load2" and completion handler.
        /// </summary>
        private void Menu_Projector_Load_Warp2(object sender, RoutedEventArgs e)
        {
            if (mainToolBar1.IsEnabled == false)
            {
                return;
            }

            if (this.world == null)
            {
                return;
            }

            if (this.bInitializing != false)
            {
                return;
            }

            if (this.m_ftpRunningFlg != false)
            {
                return;
            }

            if (CustomMsgBox.Show(this, Properties.Resources.Message5, Properties.Resources.MainWindow_Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }

            this.m_backgroundWorker = new BackgroundWorker();
            this.m_backgroundWorker.WorkerReportsProgress = true;
            this.m_backgroundWorker.WorkerSupportsCancellation = true;
            this.m_backgroundWorker.DoWork += new DoWorkEventHandler(ftp_DoWork);
            this.m_backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ftp_RunWorkerCompleted_LoadWarp2);

            if (this.bPreviewMode != false)
            {
                if (this.pjTimer.IsEnabled != false)
                {
                    this.pjTimer.Stop();
                }
            }

            ArrayList sendDataLoadWarp2 = new ArrayList();
            sendDataLoadWarp2.Add("WarpMap_Load2");
            sendDataLoadWarp2.Add(m_pjModelInfo.getIPaddress());
            sendDataLoadWarp2.Add(m_pjModelInfo.getGeometricType().ToString());
            this.m_backgroundWorker.RunWorkerAsync(sendDataLoadWarp2);

            this.m_ftpRunningFlg = true;

            this.sendingMsg = new SendingMsg();
            this.sendingMsg.Owner = this;
            this.sendingMsg.labelMessage.Content = Properties.Resources.Message_Loading;
            this.sendingMsg.Show();
            this.IsEnabled = false;
        }
        /// <summary>
        /// Same flow as the first warp map load, with its own confirmation message, command name
        /// "WarpMap_Load3" and completion handler.
        /// </summary>
        private void Menu_Projector_Load_Warp3(object sender, RoutedEventArgs e)
        {
            if (mainToolBar1.IsEnabled == false)
            {
                return;
            }

            if (this.world == null)
            {
                return;
            }

            if (this.bInitializing != false)
            {
                return;
            }

            if (this.m_ftpRunningFlg != false)
            {
                return;
            }

            if (CustomMsgBox.Show(this, Properties.Resources.Message6, Properties.Resources.MainWindow_Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }

            this.m_backgroundWorker = new BackgroundWorker();
            this.m_backgroundWorker.WorkerReportsProgress = true;
            this.m_backgroundWorker.WorkerSupportsCancellation = true;
            this.m_backgroundWorker.DoWork += new DoWorkEventHandler(ftp_DoWork);
            this.m_backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ftp_RunWorkerCompleted_LoadWarp3);

            if (this.bPreviewMode != false)
            {
                if (this.pjTimer.IsEnabled != false)
                {
                    this.pjTimer.Stop();
                }
            }

            ArrayList sendDataLoadWarp3 = new ArrayList();
            sendDataLoadWarp3.Add("WarpMap_Load3");
            sendDataLoadWarp3.Add(m_pjModelInfo.getIPaddress());
            sendDataLoadWarp3.Add(m_pjModelInfo.getGeometricType().ToString());

            this.m_backgroundWorker.RunWorkerAsync(sendDataLoadWarp3);


            this.m_ftpRunningFlg = true;

            this.sendingMsg = new SendingMsg();
            this.sendingMsg.Owner = this;
            this.sendingMsg.labelMessage.Content = Properties.Resources.Message_Loading;
            this.sendingMsg.Show();
            this.IsEnabled = false;
        }
        /// <summary>
        /// Same flow as the warp map loads, for the first blend map: its own confirmation message,
        /// command name "BlendMap_Load1" and completion handler, with the same IP and geometric
        /// type arguments.
        /// </summary>
        private void Menu_Projector_Load_Blend1(object sender, RoutedEventArgs e)
        {
            if (mainToolBar1.IsEnabled == false)
            {
                return;
            }

            if (this.world == null)
            {
                return;
            }

            if (this.bInitializing != false)
            {
                return;
            }

            if (this.m_ftpRunningFlg != false)
            {
                return;
            }

            if (CustomMsgBox.Show(this, Properties.Resources.Message6a, Properties.Resources.MainWindow_Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }

            this.m_backgroundWorker = new BackgroundWorker();
            this.m_backgroundWorker.WorkerReportsProgress = true;
            this.m_backgroundWorker.WorkerSupportsCancellation = true;
            this.m_backgroundWorker.DoWork += new DoWorkEventHandler(ftp_DoWork);
            this.m_backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ftp_RunWorkerCompleted_LoadBlend1);

            if (this.bPreviewMode != false)
            {
                if (this.pjTimer.IsEnabled != false)
                {
                    this.pjTimer.Stop();
                }
            }

            ArrayList sendDataLoadBlend1 = new ArrayList();
            sendDataLoadBlend1.Add("BlendMap_Load1");
            sendDataLoadBlend1.Add(m_pjModelInfo.getIPaddress());
            sendDataLoadBlend1.Add(m_pjModelInfo.getGeometricType().ToString());

            this.m_backgroundWorker.RunWorkerAsync(sendDataLoadBlend1);


            this.m_ftpRunningFlg = true;

            this.sendingMsg = new SendingMsg();
            this.sendingMsg.Owner = this;
            this.sendingMsg.labelMessage.Content = Properties.Resources.Message_Loading;
            this.sendingMsg.Show();
            this.IsEnabled = false;
        }
        /// <summary>
        /// Same flow as the first blend map load, with command name "BlendMap_Load2" and its own
        /// completion handler.
        /// </summary>
        private void Menu_Projector_Load_Blend2(object sender, RoutedEventArgs e)
        {
            if (mainToolBar1.IsEnabled == false)
            {
                return;
            }

            if (this.world == null)
            {
                return;
            }

            if (this.bInitializing != false)
            {
                return;
            }

            if (this.m_ftpRunningFlg != false)
            {
                return;
            }

            if (CustomMsgBox.Show(this, Properties.Resources.Message6b, Properties.Resources.MainWindow_Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }

            this.m_backgroundWorker = new BackgroundWorker();
            this.m_backgroundWorker.WorkerReportsProgress = true;
            this.m_backgroundWorker.WorkerSupportsCancellation = true;
            this.m_backgroundWorker.DoWork += new DoWorkEventHandler(ftp_DoWork);
            this.m_backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ftp_RunWorkerCompleted_LoadBlend2);

            if (this.bPreviewMode != false)
            {
                if (this.pjTimer.IsEnabled != false)
                {
                    this.pjTimer.Stop();
                }
            }

            ArrayList sendDataLoadBlend2 = new ArrayList();
            sendDataLoadBlend2.Add("BlendMap_Load2");
            sendDataLoadBlend2.Add(m_pjModelInfo.getIPaddress());
            sendDataLoadBlend2.Add(m_pjModelInfo.getGeometricType().ToString());

            this.m_backgroundWorker.RunWorkerAsync(sendDataLoadBlend2);

            this.m_ftpRunningFlg = true;

            this.sendingMsg = new SendingMsg();
            this.sendingMsg.Owner = this;
            this.sendingMsg.labelMessage.Content = Properties.Resources.Message_Loading;
            this.sendingMsg.Show();
            this.IsEnabled = false;
        }
        /// <summary>
        /// Same flow as the first blend map load, with command name "BlendMap_Load3" and its own
        /// completion handler.
        /// </summary>
        private void Menu_Projector_Load_Blend3(object sender, RoutedEventArgs e)
        {
            if (mainToolBar1.IsEnabled == false)
            {
                return;
            }

            if (this.world == null)
            {
                return;
            }

            if (this.bInitializing != false)
            {
                return;
            }

            if (this.m_ftpRunningFlg != false)
            {
                return;
            }

            if (CustomMsgBox.Show(this, Properties.Resources.Message6c, Properties.Resources.MainWindow_Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }

            this.m_backgroundWorker = new BackgroundWorker();
            this.m_backgroundWorker.WorkerReportsProgress = true;
            this.m_backgroundWorker.WorkerSupportsCancellation = true;
            this.m_backgroundWorker.DoWork += new DoWorkEventHandler(ftp_DoWork);
            this.m_backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ftp_RunWorkerCompleted_LoadBlend3);

            if (this.bPreviewMode != false)
            {
                if (this.pjTimer.IsEnabled != false)
                {
                    this.pjTimer.Stop();
                }
            }

            ArrayList sendDataLoadBlend3 = new ArrayList();
            sendDataLoadBlend3.Add("BlendMap_Load3");
            sendDataLoadBlend3.Add(m_pjModelInfo.getIPaddress());
            sendDataLoadBlend3.Add(m_pjModelInfo.getGeometricType().ToString());

            this.m_backgroundWorker.RunWorkerAsync(sendDataLoadBlend3);

            this.m_ftpRunningFlg = true;

            this.sendingMsg = new SendingMsg();
            this.sendingMsg.Owner = this;
            this.sendingMsg.labelMessage.Content = Properties.Resources.Message_Loading;
            this.sendingMsg.Show();
            this.IsEnabled = false;
        }
        #endregion
    }
}
