/*
 * Keeps the main window's lens menu and angle display in step with the projector model held in
 * m_pjModelInfo. UpdateMenu_LensType reads the model's geometric type, model ID, warp map version
 * and resolution. From these it decides which lens menu items are visible, which one is checked,
 * which can be picked, what textLensType shows and whether the angle setup button and menu are
 * enabled. UpdateMenu_ProjectorAngle turns the horizontal and vertical offsets into whole degrees
 * for the angle text boxes and writes the raw offsets back into m_pjModelInfo. It also picks a
 * status bar image from where the field of view sits between the tele and wide limits. Both
 * methods read m_pjModelInfo, so it must be set before either is called.
 */
using System;
using ProjectorCommon;
using System.Windows.Controls;

namespace ProjectorWarpingTool
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Rebuilds the lens menu for lensType. Each path first sets the Visibility of whole item
        /// groups, then enables or disables the angle setup controls and clears the IsChecked of
        /// the items it handles. Last, it checks the item matching lensType and writes that lens's
        /// label into textLensType. With flag false every item of the shown group stays pickable;
        /// with flag true only the current lens's item stays enabled. The same lensType number
        /// names different lenses in different branches, so the code passed in must follow the
        /// numbering of the model that is loaded.
        /// </summary>
        private void UpdateMenu_LensType(int lensType, bool flag)
        {
            // Geometric types 1, 2 and 3 go through the model-ID and warp-map checks below and
            // always return inside this block. Any other geometric type skips it and reaches the
            // USL901-group path at the bottom, which uses its own lens numbering 1 to 8.
            if (m_pjModelInfo.getGeometricType() == 1 ||
                m_pjModelInfo.getGeometricType() == 2 ||
                m_pjModelInfo.getGeometricType() == 3)
            {
                // Models 20625, 20626, 20689 and 20690 offer only the FL701 group. The USL901
                // group, both separators and the Fixed item are hidden here whatever the warp map
                // version.
                if (((m_pjModelInfo.getModelID() == 20625) || (m_pjModelInfo.getModelID() == 20626)) ||
                    ((m_pjModelInfo.getModelID() == 20690) || (m_pjModelInfo.getModelID() == 20689)))
                {
                    menuLens_USL901.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_SL902.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_SD903X.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_ML904.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_LL905.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_UL906.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_FL900.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_Separator.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_FL701.Visibility = System.Windows.Visibility.Visible;
                    menuLens_SL712.Visibility = System.Windows.Visibility.Visible;
                    menuLens_ML713.Visibility = System.Windows.Visibility.Visible;
                    menuLens_LL704.Visibility = System.Windows.Visibility.Visible;
                    menuLens_UL705.Visibility = System.Windows.Visibility.Visible;
                    menuLens_FL710.Visibility = System.Windows.Visibility.Visible;
                    menuLens_USL701.Visibility = System.Windows.Visibility.Visible;
                    menuLens_Separator2.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_Fixed.Visibility = System.Windows.Visibility.Collapsed;

                    // Lens code 6, labelled FL-710/720 in the switch below, turns off both angle
                    // setup controls. Any other code, unknown ones included, turns them back on,
                    // so their state never carries over from an earlier call.
                    if (lensType == 6)
                    {
                        this.buttonSetupAngle.IsEnabled = false;
                        this.menuProjectorAngle.IsEnabled = false;
                    }
                    else
                    {
                        this.buttonSetupAngle.IsEnabled = true;
                        this.menuProjectorAngle.IsEnabled = true;
                    }

                    // Only the FL701 group is unchecked, since it is the only group this branch
                    // shows; the hidden USL901 items and menuLens_Fixed keep whatever IsChecked
                    // and IsEnabled they had from an earlier call.
                    menuLens_FL701.IsChecked = false;
                    menuLens_SL712.IsChecked = false;
                    menuLens_ML713.IsChecked = false;
                    menuLens_LL704.IsChecked = false;
                    menuLens_UL705.IsChecked = false;
                    menuLens_FL710.IsChecked = false;
                    menuLens_USL701.IsChecked = false;

                    // With flag false all seven visible items are enabled and the switch checks at
                    // most one. Example: lensType 3 sets textLensType to LL-704 and checks
                    // menuLens_LL704, while lensType 9 shows the Unknown label and leaves every
                    // item unchecked.
                    if (false == flag)
                    {
                        menuLens_FL701.IsEnabled = true;
                        menuLens_SL712.IsEnabled = true;
                        menuLens_ML713.IsEnabled = true;
                        menuLens_LL704.IsEnabled = true;
                        menuLens_UL705.IsEnabled = true;
                        menuLens_FL710.IsEnabled = true;
                        menuLens_USL701.IsEnabled = true;
                        // Codes 1 to 7 cover the FL701 group but not in item order: 5 is FL-701
                        // and 1 is SL-712, so a new lens must be added by code, not by position.
                        switch (lensType)
                        {
                            case 5:
                                textLensType.Text = "FL-701";
                                menuLens_FL701.IsChecked = true;
                                break;
                            case 1:
                                textLensType.Text = "SL-712";
                                menuLens_SL712.IsChecked = true;
                                break;
                            case 2:
                                textLensType.Text = "ML-713";
                                menuLens_ML713.IsChecked = true;
                                break;
                            case 3:
                                textLensType.Text = "LL-704";
                                menuLens_LL704.IsChecked = true;
                                break;
                            case 4:
                                textLensType.Text = "UL-705";
                                menuLens_UL705.IsChecked = true;
                                break;
                            case 6:
                                textLensType.Text = "FL-710/720";
                                menuLens_FL710.IsChecked = true;
                                break;
                            case 7:
                                textLensType.Text = "USL-701";
                                menuLens_USL701.IsChecked = true;
                                break;
                            default:
                                textLensType.Text = Properties.Resources.Label_Unknown;
                                break;
                        }
                    }
                    else
                    {
                        // With flag true all seven items are first disabled and the switch
                        // re-enables only the one it checks, so the menu shows the current lens
                        // but offers no other. For an unknown code nothing is re-enabled and the
                        // whole visible group stays greyed out.
                        menuLens_FL701.IsEnabled = false;
                        menuLens_SL712.IsEnabled = false;
                        menuLens_ML713.IsEnabled = false;
                        menuLens_LL704.IsEnabled = false;
                        menuLens_UL705.IsEnabled = false;
                        menuLens_FL710.IsEnabled = false;
                        menuLens_USL701.IsEnabled = false;
                        switch (lensType)
                        {
                            case 5:
                                textLensType.Text = "FL-701";
                                menuLens_FL701.IsEnabled = true;
                                menuLens_FL701.IsChecked = true;
                                break;
                            case 1:
                                textLensType.Text = "SL-712";
                                menuLens_SL712.IsEnabled = true;
                                menuLens_SL712.IsChecked = true;
                                break;
                            case 2:
                                textLensType.Text = "ML-713";
                                menuLens_ML713.IsEnabled = true;
                                menuLens_ML713.IsChecked = true;
                                break;
                            case 3:
                                textLensType.Text = "LL-704";
                                menuLens_LL704.IsEnabled = true;
                                menuLens_LL704.IsChecked = true;
                                break;
                            case 4:
                                textLensType.Text = "UL-705";
                                menuLens_UL705.IsEnabled = true;
                                menuLens_UL705.IsChecked = true;
                                break;
                            case 6:
                                textLensType.Text = "FL-710/720";
                                menuLens_FL710.IsEnabled = true;
                                menuLens_FL710.IsChecked = true;
                                break;
                            case 7:
                                textLensType.Text = "USL-701";
                                menuLens_USL701.IsEnabled = true;
                                menuLens_USL701.IsChecked = true;
                                break;
                            default:
                                textLensType.Text = Properties.Resources.Label_Unknown;
                                break;
                        }
                    }
                    // Returning here keeps the warp-map-version logic further down from overriding
                    // the visibility just set.
                    return;
                }
                else if (((m_pjModelInfo.getModelID() == 32850) || (m_pjModelInfo.getModelID() == 32969)))
                {
                    menuLens_USL901.Visibility = System.Windows.Visibility.Visible;
                    menuLens_SL902.Visibility = System.Windows.Visibility.Visible;
                    menuLens_SD903X.Visibility = System.Windows.Visibility.Visible;
                    menuLens_ML904.Visibility = System.Windows.Visibility.Visible;
                    menuLens_LL905.Visibility = System.Windows.Visibility.Visible;
                    menuLens_UL906.Visibility = System.Windows.Visibility.Visible;
                    menuLens_FL900.Visibility = System.Windows.Visibility.Visible;
                    // Both separators stay collapsed, so the USL901 group appears on its own with
                    // no divider.
                    menuLens_Separator.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_FL701.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_SL712.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_ML713.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_LL704.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_UL705.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_FL710.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_USL701.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_Separator2.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_Fixed.Visibility = System.Windows.Visibility.Collapsed;

                    // Code 24, labelled FL-920 below, is the lens that disables the angle setup
                    // controls in this branch; every other code enables them.
                    if (lensType == 24)
                    {
                        this.buttonSetupAngle.IsEnabled = false;
                        this.menuProjectorAngle.IsEnabled = false;
                    }
                    else
                    {
                        this.buttonSetupAngle.IsEnabled = true;
                        this.menuProjectorAngle.IsEnabled = true;
                    }

                    // Only this branch's own group is unchecked; the FL701 items and
                    // menuLens_Fixed are hidden but keep their earlier checked and enabled state.
                    menuLens_USL901.IsChecked = false;
                    menuLens_SL902.IsChecked = false;
                    menuLens_SD903X.IsChecked = false;
                    menuLens_ML904.IsChecked = false;
                    menuLens_LL905.IsChecked = false;
                    menuLens_UL906.IsChecked = false;
                    menuLens_FL900.IsChecked = false;

                    if (false == flag)
                    {
                        menuLens_USL901.IsEnabled = true;
                        menuLens_SL902.IsEnabled = true;
                        menuLens_SD903X.IsEnabled = true;
                        menuLens_ML904.IsEnabled = true;
                        menuLens_LL905.IsEnabled = true;
                        menuLens_UL906.IsEnabled = true;
                        menuLens_FL900.IsEnabled = true;
                        // Codes here are 17, 18, 19, 21, 22, 23 and 24. There is no case 20, so
                        // lensType 20 falls to default and shows the Unknown label with nothing
                        // checked.
                        switch (lensType)
                        {
                            case 17:
                                textLensType.Text = "USL-901A";
                                menuLens_USL901.IsChecked = true;
                                break;
                            case 18:
                                textLensType.Text = "SL-902";
                                menuLens_SL902.IsChecked = true;
                                break;
                            case 19:
                                textLensType.Text = "SD-903";
                                menuLens_SD903X.IsChecked = true;
                                break;
                            case 21:
                                textLensType.Text = "ML-904";
                                menuLens_ML904.IsChecked = true;
                                break;
                            case 22:
                                textLensType.Text = "LL-905";
                                menuLens_LL905.IsChecked = true;
                                break;
                            case 23:
                                textLensType.Text = "UL-906";
                                menuLens_UL906.IsChecked = true;
                                break;
                            case 24:
                                textLensType.Text = "FL-920";
                                menuLens_FL900.IsChecked = true;
                                break;
                            default:
                                textLensType.Text = Properties.Resources.Label_Unknown;
                                break;
                        }
                    }
                    else
                    {
                        // Same disable-all-then-re-enable-one pattern as the FL701 branch, applied
                        // to the USL901 group.
                        menuLens_USL901.IsEnabled = false;
                        menuLens_SL902.IsEnabled = false;
                        menuLens_SD903X.IsEnabled = false;
                        menuLens_ML904.IsEnabled = false;
                        menuLens_LL905.IsEnabled = false;
                        menuLens_UL906.IsEnabled = false;
                        menuLens_FL900.IsEnabled = false;
                        switch (lensType)
                        {
                            case 17:
                                textLensType.Text = "USL-901A";
                                menuLens_USL901.IsEnabled = true;
                                menuLens_USL901.IsChecked = true;
                                break;
                            case 18:
                                textLensType.Text = "SL-902";
                                menuLens_SL902.IsEnabled = true;
                                menuLens_SL902.IsChecked = true;
                                break;
                            case 19:
                                textLensType.Text = "SD-903";
                                menuLens_SD903X.IsEnabled = true;
                                menuLens_SD903X.IsChecked = true;
                                break;
                            case 21:
                                textLensType.Text = "ML-904";
                                menuLens_ML904.IsEnabled = true;
                                menuLens_ML904.IsChecked = true;
                                break;
                            case 22:
                                textLensType.Text = "LL-905";
                                menuLens_LL905.IsEnabled = true;
                                menuLens_LL905.IsChecked = true;
                                break;
                            case 23:
                                textLensType.Text = "UL-906";
                                menuLens_UL906.IsEnabled = true;
                                menuLens_UL906.IsChecked = true;
                                break;
                            case 24:
                                textLensType.Text = "FL-920";
                                menuLens_FL900.IsEnabled = true;
                                menuLens_FL900.IsChecked = true;
                                break;
                            default:
                                textLensType.Text = Properties.Resources.Label_Unknown;
                                break;
                        }
                    }
                    return;
                }
                else if (((m_pjModelInfo.getModelID() == 41041) || (m_pjModelInfo.getModelID() == 41065)) ||
                    (m_pjModelInfo.getModelID() == 45138) || (m_pjModelInfo.getModelID() == 45137))
                {
                    menuLens_USL901.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_SL902.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_SD903X.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_ML904.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_LL905.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_UL906.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_FL900.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_Separator.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_FL701.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_SL712.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_ML713.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_LL704.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_UL705.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_FL710.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_USL701.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_Separator2.Visibility = System.Windows.Visibility.Collapsed;
                    // This branch ignores both lensType and flag. It always labels the lens as
                    // fixed, checks and enables menuLens_Fixed, and returns without touching
                    // buttonSetupAngle, menuProjectorAngle or the hidden items' checked and
                    // enabled state.
                    menuLens_Fixed.Visibility = System.Windows.Visibility.Visible;
                    textLensType.Text = Properties.Resources.Label_LensType_Fixed;
                    menuLens_Fixed.IsChecked = true;
                    menuLens_Fixed.IsEnabled = true;
                    return;

                }
                else
                {
                    // For every other model of geometric type 1 to 3 the warp map version picks
                    // the groups, in three steps that combine as follows. Version 3 shows only
                    // Fixed. Version 4 shows only the USL901 group. Version 2 without
                    // App.CmdLine_EnableDraviriaModel shows the FL701 group, Separator2 and Fixed.
                    // Version 2 with that switch, and any other version, shows both groups, both
                    // separators and Fixed.
                    if (m_pjModelInfo.getWarpMapVersion() == 3)
                    {
                        menuLens_USL901.Visibility = System.Windows.Visibility.Collapsed;
                        menuLens_SL902.Visibility = System.Windows.Visibility.Collapsed;
                        menuLens_SD903X.Visibility = System.Windows.Visibility.Collapsed;
                        menuLens_ML904.Visibility = System.Windows.Visibility.Collapsed;
                        menuLens_LL905.Visibility = System.Windows.Visibility.Collapsed;
                        menuLens_UL906.Visibility = System.Windows.Visibility.Collapsed;
                        menuLens_FL900.Visibility = System.Windows.Visibility.Collapsed;
                        menuLens_Separator.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        menuLens_USL901.Visibility = System.Windows.Visibility.Visible;
                        menuLens_SL902.Visibility = System.Windows.Visibility.Visible;
                        menuLens_SD903X.Visibility = System.Windows.Visibility.Visible;
                        menuLens_ML904.Visibility = System.Windows.Visibility.Visible;
                        menuLens_LL905.Visibility = System.Windows.Visibility.Visible;
                        menuLens_UL906.Visibility = System.Windows.Visibility.Visible;
                        menuLens_FL900.Visibility = System.Windows.Visibility.Visible;
                        menuLens_Separator.Visibility = System.Windows.Visibility.Visible;

                        // The USL901 group and its separator are first made visible and then
                        // hidden again for version 2 unless App.CmdLine_EnableDraviriaModel is on.
                        if (App.CmdLine_EnableDraviriaModel == false && m_pjModelInfo.getWarpMapVersion() == 2)
                        {
                            menuLens_USL901.Visibility = System.Windows.Visibility.Collapsed;
                            menuLens_SL902.Visibility = System.Windows.Visibility.Collapsed;
                            menuLens_SD903X.Visibility = System.Windows.Visibility.Collapsed;
                            menuLens_ML904.Visibility = System.Windows.Visibility.Collapsed;
                            menuLens_LL905.Visibility = System.Windows.Visibility.Collapsed;
                            menuLens_UL906.Visibility = System.Windows.Visibility.Collapsed;
                            menuLens_FL900.Visibility = System.Windows.Visibility.Collapsed;
                            menuLens_Separator.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                }
                // Versions 3 and 4 hide the FL701 group and Separator2; all other versions show
                // them.
                if (m_pjModelInfo.getWarpMapVersion() == 3 ||
                    m_pjModelInfo.getWarpMapVersion() == 4)
                {
                    menuLens_FL701.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_SL712.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_ML713.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_LL704.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_UL705.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_FL710.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_USL701.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_Separator2.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    menuLens_FL701.Visibility = System.Windows.Visibility.Visible;
                    menuLens_SL712.Visibility = System.Windows.Visibility.Visible;
                    menuLens_ML713.Visibility = System.Windows.Visibility.Visible;
                    menuLens_LL704.Visibility = System.Windows.Visibility.Visible;
                    menuLens_UL705.Visibility = System.Windows.Visibility.Visible;
                    menuLens_FL710.Visibility = System.Windows.Visibility.Visible;
                    menuLens_USL701.Visibility = System.Windows.Visibility.Visible;
                    menuLens_Separator2.Visibility = System.Windows.Visibility.Visible;
                }
                // Version 4 collapses menuLens_Separator after the branch above made it visible.
                // Because this step runs later it wins, so moving it ahead of that branch would
                // leave the separator shown.
                if (m_pjModelInfo.getWarpMapVersion() == 4)
                {
                    menuLens_Separator.Visibility = System.Windows.Visibility.Collapsed;
                    menuLens_Fixed.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    // Fixed is visible for every version except 4, though the flag and resolution
                    // checks below may still leave it disabled.
                    menuLens_Fixed.Visibility = System.Windows.Visibility.Visible;
                }

                // Both numberings share one menu here, so code 24 (FL-920) and code 6 (FL-710/720)
                // each disable the angle setup controls. Every other code, including 0 for Fixed,
                // enables them.
                if (lensType == 24)
                {
                    this.buttonSetupAngle.IsEnabled = false;
                    this.menuProjectorAngle.IsEnabled = false;
                }
                else if (lensType == 6)
                {
                    this.buttonSetupAngle.IsEnabled = false;
                    this.menuProjectorAngle.IsEnabled = false;
                }
                else
                {
                    this.buttonSetupAngle.IsEnabled = true;
                    this.menuProjectorAngle.IsEnabled = true;
                }

                // Lens code 0 disables menuHD. Nothing in this method enables it again, so for any
                // other code menuHD keeps whatever state it had before the call.
                if (lensType == 0)
                {
                    menuHD.IsEnabled = false;
                }

                // All fifteen items are unchecked because any of them may be visible in this
                // branch, so after the switch at most one is checked.
                menuLens_USL901.IsChecked = false;
                menuLens_SL902.IsChecked = false;
                menuLens_SD903X.IsChecked = false;
                menuLens_ML904.IsChecked = false;
                menuLens_LL905.IsChecked = false;
                menuLens_UL906.IsChecked = false;
                menuLens_FL900.IsChecked = false;
                menuLens_FL701.IsChecked = false;
                menuLens_SL712.IsChecked = false;
                menuLens_ML713.IsChecked = false;
                menuLens_LL704.IsChecked = false;
                menuLens_UL705.IsChecked = false;
                menuLens_FL710.IsChecked = false;
                menuLens_USL701.IsChecked = false;
                menuLens_Fixed.IsChecked = false;

                // On the flag-false path all fourteen group items are enabled, and menuLens_Fixed
                // is handled apart by resolution.
                if (false == flag)
                {
                    menuLens_USL901.IsEnabled = true;
                    menuLens_SL902.IsEnabled = true;
                    menuLens_SD903X.IsEnabled = true;
                    menuLens_ML904.IsEnabled = true;
                    menuLens_LL905.IsEnabled = true;
                    menuLens_UL906.IsEnabled = true;
                    menuLens_FL900.IsEnabled = true;
                    menuLens_FL701.IsEnabled = true;
                    menuLens_SL712.IsEnabled = true;
                    menuLens_ML713.IsEnabled = true;
                    menuLens_LL704.IsEnabled = true;
                    menuLens_UL705.IsEnabled = true;
                    menuLens_FL710.IsEnabled = true;
                    menuLens_USL701.IsEnabled = true;

                    // A 1920 by 1080 model cannot pick menuLens_Fixed, while any other resolution
                    // can. For code 0 the switch still checks it even when it is disabled.
                    if (m_pjModelInfo.getVerticalResolution() == 1080 && m_pjModelInfo.getHorizontalResolution() == 1920)
                    {
                        menuLens_Fixed.IsEnabled = false;
                    }
                    else
                    {
                        menuLens_Fixed.IsEnabled = true;
                    }

                    // The numberings do not overlap here: 1 to 7 for the FL701 group, 17 to 24 for
                    // the USL901 group and 0 for Fixed, so one switch serves all three. Codes such
                    // as 8 or 20 fall to default.
                    switch (lensType)
                    {
                        case 17:
                            textLensType.Text = "USL-901A";
                            menuLens_USL901.IsChecked = true;
                            break;
                        case 18:
                            textLensType.Text = "SL-902";
                            menuLens_SL902.IsChecked = true;
                            break;
                        case 19:
                            textLensType.Text = "SD-903";
                            menuLens_SD903X.IsChecked = true;
                            break;
                        case 21:
                            textLensType.Text = "ML-904";
                            menuLens_ML904.IsChecked = true;
                            break;
                        case 22:
                            textLensType.Text = "LL-905";
                            menuLens_LL905.IsChecked = true;
                            break;
                        case 23:
                            textLensType.Text = "UL-906";
                            menuLens_UL906.IsChecked = true;
                            break;
                        case 24:
                            textLensType.Text = "FL-920";
                            menuLens_FL900.IsChecked = true;
                            break;
                        case 5:
                            textLensType.Text = "FL-701";
                            menuLens_FL701.IsChecked = true;
                            break;
                        case 1:
                            textLensType.Text = "SL-712";
                            menuLens_SL712.IsChecked = true;
                            break;
                        case 2:
                            textLensType.Text = "ML-713";
                            menuLens_ML713.IsChecked = true;
                            break;
                        case 3:
                            textLensType.Text = "LL-704";
                            menuLens_LL704.IsChecked = true;
                            break;
                        case 4:
                            textLensType.Text = "UL-705";
                            menuLens_UL705.IsChecked = true;
                            break;
                        case 6:
                            textLensType.Text = "FL-710/720";
                            menuLens_FL710.IsChecked = true;
                            break;
                        case 7:
                            textLensType.Text = "USL-701";
                            menuLens_USL701.IsChecked = true;
                            break;
                        case 0:
                            textLensType.Text = Properties.Resources.Label_LensType_Fixed;
                            menuLens_Fixed.IsChecked = true;
                            break;
                        default:
                            textLensType.Text = Properties.Resources.Label_Unknown;
                            break;
                    }
                }
                else
                {
                    // With flag true every item, Fixed included, is disabled and only the matched
                    // one is re-enabled and checked. Code 0 re-enables Fixed even on a 1920 by
                    // 1080 model, because the resolution test sits only on the flag-false path.
                    menuLens_USL901.IsEnabled = false;
                    menuLens_SL902.IsEnabled = false;
                    menuLens_SD903X.IsEnabled = false;
                    menuLens_ML904.IsEnabled = false;
                    menuLens_LL905.IsEnabled = false;
                    menuLens_UL906.IsEnabled = false;
                    menuLens_FL900.IsEnabled = false;
                    menuLens_FL701.IsEnabled = false;
                    menuLens_SL712.IsEnabled = false;
                    menuLens_ML713.IsEnabled = false;
                    menuLens_LL704.IsEnabled = false;
                    menuLens_UL705.IsEnabled = false;
                    menuLens_FL710.IsEnabled = false;
                    menuLens_USL701.IsEnabled = false;
                    menuLens_Fixed.IsEnabled = false;
                    switch (lensType)
                    {
                        case 17:
                            textLensType.Text = "USL-901A";
                            menuLens_USL901.IsEnabled = true;
                            menuLens_USL901.IsChecked = true;
                            break;
                        case 18:
                            textLensType.Text = "SL-902";
                            menuLens_SL902.IsEnabled = true;
                            menuLens_SL902.IsChecked = true;
                            break;
                        case 19:
                            textLensType.Text = "SD-903";
                            menuLens_SD903X.IsEnabled = true;
                            menuLens_SD903X.IsChecked = true;
                            break;
                        case 21:
                            textLensType.Text = "ML-904";
                            menuLens_ML904.IsEnabled = true;
                            menuLens_ML904.IsChecked = true;
                            break;
                        case 22:
                            textLensType.Text = "LL-905";
                            menuLens_LL905.IsEnabled = true;
                            menuLens_LL905.IsChecked = true;
                            break;
                        case 23:
                            textLensType.Text = "UL-906";
                            menuLens_UL906.IsEnabled = true;
                            menuLens_UL906.IsChecked = true;
                            break;
                        case 24:
                            textLensType.Text = "FL-920";
                            menuLens_FL900.IsEnabled = true;
                            menuLens_FL900.IsChecked = true;
                            break;
                        case 5:
                            textLensType.Text = "FL-701";
                            menuLens_FL701.IsEnabled = true;
                            menuLens_FL701.IsChecked = true;
                            break;
                        case 1:
                            textLensType.Text = "SL-712";
                            menuLens_SL712.IsEnabled = true;
                            menuLens_SL712.IsChecked = true;
                            break;
                        case 2:
                            textLensType.Text = "ML-713";
                            menuLens_ML713.IsEnabled = true;
                            menuLens_ML713.IsChecked = true;
                            break;
                        case 3:
                            textLensType.Text = "LL-704";
                            menuLens_LL704.IsEnabled = true;
                            menuLens_LL704.IsChecked = true;
                            break;
                        case 4:
                            textLensType.Text = "UL-705";
                            menuLens_UL705.IsEnabled = true;
                            menuLens_UL705.IsChecked = true;
                            break;
                         case 6:
                            textLensType.Text = "FL-710/720";
                            menuLens_FL710.IsEnabled = true;
                            menuLens_FL710.IsChecked = true;
                            break;
                        case 7:
                            textLensType.Text = "USL-701";
                            menuLens_USL701.IsEnabled = true;
                            menuLens_USL701.IsChecked = true;
                            break;
                        // Code 0 shows the Fixed resource label rather than a literal lens name,
                        // as the default case does with Label_Unknown.
                        case 0:
                            textLensType.Text = Properties.Resources.Label_LensType_Fixed;
                            menuLens_Fixed.IsEnabled = true;
                            menuLens_Fixed.IsChecked = true;
                            break;
                        default:
                            textLensType.Text = Properties.Resources.Label_Unknown;
                            break;
                    }
                }
                // Every geometric type 1 to 3 call ends here or at one of the earlier returns, so
                // the code below never runs for them.
                return;
            }

            // Geometric types other than 1, 2 and 3 show only the USL901 group, with both
            // separators, the FL701 items and Fixed hidden.
            menuLens_USL901.Visibility = System.Windows.Visibility.Visible;
            menuLens_SL902.Visibility = System.Windows.Visibility.Visible;
            menuLens_SD903X.Visibility = System.Windows.Visibility.Visible;
            menuLens_ML904.Visibility = System.Windows.Visibility.Visible;
            menuLens_LL905.Visibility = System.Windows.Visibility.Visible;
            menuLens_UL906.Visibility = System.Windows.Visibility.Visible;
            menuLens_FL900.Visibility = System.Windows.Visibility.Visible;
            menuLens_Separator.Visibility = System.Windows.Visibility.Collapsed;
            menuLens_USL701.Visibility = System.Windows.Visibility.Collapsed;
            menuLens_FL701.Visibility = System.Windows.Visibility.Collapsed;
            menuLens_SL712.Visibility = System.Windows.Visibility.Collapsed;
            menuLens_ML713.Visibility = System.Windows.Visibility.Collapsed;
            menuLens_LL704.Visibility = System.Windows.Visibility.Collapsed;
            menuLens_UL705.Visibility = System.Windows.Visibility.Collapsed;
            menuLens_FL710.Visibility = System.Windows.Visibility.Collapsed;
            menuLens_Separator2.Visibility = System.Windows.Visibility.Collapsed;
            menuLens_Fixed.Visibility = System.Windows.Visibility.Collapsed;

            // In this numbering code 8 is FL-920, so it is the one that disables the angle setup
            // controls.
            if (lensType == 8)
            {
                this.buttonSetupAngle.IsEnabled = false;
                this.menuProjectorAngle.IsEnabled = false;
            }
            else
            {
                this.buttonSetupAngle.IsEnabled = true;
                this.menuProjectorAngle.IsEnabled = true;
            }

            // Only the USL901 group is unchecked; the hidden FL701 items and Fixed keep their
            // previous state.
            menuLens_USL901.IsChecked = false;
            menuLens_SL902.IsChecked = false;
            menuLens_SD903X.IsChecked = false;
            menuLens_ML904.IsChecked = false;
            menuLens_LL905.IsChecked = false;
            menuLens_UL906.IsChecked = false;
            menuLens_FL900.IsChecked = false;

            if (false == flag)
            {
                menuLens_USL901.IsEnabled = true;
                menuLens_SL902.IsEnabled = true;
                menuLens_SD903X.IsEnabled = true;
                menuLens_ML904.IsEnabled = true;
                menuLens_LL905.IsEnabled = true;
                menuLens_UL906.IsEnabled = true;
                menuLens_FL900.IsEnabled = true;
                // Codes 1, 2, 3, 5, 6, 7 and 8 here reach the same USL901 items that the
                // 32850/32969 branch reaches with 17 to 24. Example: lensType 5 here checks
                // menuLens_ML904 and shows ML-904, whereas in the FL701 branches 5 means FL-701.
                // There is no case 4, so 4 shows the Unknown label.
                switch (lensType)
                {
                    case 1:
                        textLensType.Text = "USL-901A";
                        menuLens_USL901.IsChecked = true;
                        break;
                    case 2:
                        textLensType.Text = "SL-902";
                        menuLens_SL902.IsChecked = true;
                        break;
                    case 3:
                        textLensType.Text = "SD-903";
                        menuLens_SD903X.IsChecked = true;
                        break;
                    case 5:
                        textLensType.Text = "ML-904";
                        menuLens_ML904.IsChecked = true;
                        break;
                    case 6:
                        textLensType.Text = "LL-905";
                        menuLens_LL905.IsChecked = true;
                        break;
                    case 7:
                        textLensType.Text = "UL-906";
                        menuLens_UL906.IsChecked = true;
                        break;
                    case 8:
                        textLensType.Text = "FL-920";
                        menuLens_FL900.IsChecked = true;
                        break;
                    default:
                        textLensType.Text = Properties.Resources.Label_Unknown;
                        break;
                }
            }
            else
            {
                // Disable all seven, then re-enable only the matched item, as in the other
                // flag-true paths; an unknown code leaves the group fully disabled.
                menuLens_USL901.IsEnabled = false;
                menuLens_SL902.IsEnabled = false;
                menuLens_SD903X.IsEnabled = false;
                menuLens_ML904.IsEnabled = false;
                menuLens_LL905.IsEnabled = false;
                menuLens_UL906.IsEnabled = false;
                menuLens_FL900.IsEnabled = false;
                switch (lensType)
                {
                    case 1:
                        textLensType.Text = "USL-901A";
                        menuLens_USL901.IsEnabled = true;
                        menuLens_USL901.IsChecked = true;
                        break;
                    case 2:
                        textLensType.Text = "SL-902";
                        menuLens_SL902.IsEnabled = true;
                        menuLens_SL902.IsChecked = true;
                        break;
                    case 3:
                        textLensType.Text = "SD-903";
                        menuLens_SD903X.IsEnabled = true;
                        menuLens_SD903X.IsChecked = true;
                        break;
                    case 5:
                        textLensType.Text = "ML-904";
                        menuLens_ML904.IsEnabled = true;
                        menuLens_ML904.IsChecked = true;
                        break;
                    case 6:
                        textLensType.Text = "LL-905";
                        menuLens_LL905.IsEnabled = true;
                        menuLens_LL905.IsChecked = true;
                        break;
                    case 7:
                        textLensType.Text = "UL-906";
                        menuLens_UL906.IsEnabled = true;
                        menuLens_UL906.IsChecked = true;
                        break;
                    case 8:
                        textLensType.Text = "FL-920";
                        menuLens_FL900.IsEnabled = true;
                        menuLens_FL900.IsChecked = true;
                        break;
                    default:
                        textLensType.Text = Properties.Resources.Label_Unknown;
                        break;
                }
            }
            return;
        }

        /// <summary>
        /// Updates the angle text boxes and the field-of-view bar. The offsets are handled as
        /// ratios whose arctangent is the angle, while the field of view arrives already in
        /// degrees.
        /// </summary>
        private void UpdateMenu_ProjectorAngle(double dblHorizontalOffset, double dblVerticalOffset, double dblHorizontalFieldOfViewInDegree)
        {
            // get offset angle
            double dblHorizontalOffsetInDegree = Math.Atan2(dblHorizontalOffset, 1) * 360.0 / (2 * Math.PI);
            // Atan2(v, 1) is the arctangent of v, and multiplying by 360 / (2π) turns radians into
            // degrees. Example: an offset of 1 gives π/4 radians, which is 45 degrees, and an
            // offset of 0.5 gives about 26.57 degrees. The result always lies strictly between -90
            // and 90.
            double dblVerticalOffsetInDegree = Math.Atan2(dblVerticalOffset, 1) * 360.0 / (2 * Math.PI);

            // Math.Round without a mode rounds halves to the even neighbour, so 26.57 becomes 27,
            // but 26.5 becomes 26 and 27.5 becomes 28.
            double dblOffsetX = Math.Round(dblHorizontalOffsetInDegree);
            double dblOffsetY = Math.Round(dblVerticalOffsetInDegree);
            double dblFOV = Math.Round(dblHorizontalFieldOfViewInDegree);

            // The raw offsets, not the rounded degrees, are written back, so later reads of
            // m_pjModelInfo keep full precision and the same units as the arguments.
            m_pjModelInfo.setHorizontalOffset(dblHorizontalOffset);
            m_pjModelInfo.setVerticalOffset(dblVerticalOffset);

            // The text boxes show only the rounded whole degrees, so small offset changes may
            // leave the displayed angle unchanged.
            textHorizontalAngle.Text = dblOffsetX.ToString();
            textVerticalAngle.Text = dblOffsetY.ToString();

            // num is the bar position as a percent of the lens zoom span; lens type 8 from
            // getLensType skips the formula and fills the bar to 100.
            double num;

            // Calculate scale ratio of bar
            if (m_pjModelInfo.getLensType() == 8)
            {
                // for Fixed Lens Type
                num = 100.0;
            }
            else
            {
                // num is 0 when the rounded field of view equals the rounded tele value and 100
                // when it equals the rounded wide value. Example: FOV 40, tele 30.4 and wide 49.6
                // round to 40, 30 and 50, giving (40 - 30) * 100 / (50 - 30) = 50. Values outside
                // the tele-to-wide span are not clamped, so num can fall below 0 or above 100, and
                // the rounded wide and tele values must differ for num to be a number.
                num = (dblFOV - Math.Round(m_pjModelInfo.getFieldOfViewTele())) * 100.0 / (Math.Round(m_pjModelInfo.getFieldOfViewWide()) - Math.Round(m_pjModelInfo.getFieldOfViewTele()));
            }

            // The percent is rounded again and joined into a relative file name, so the bar is
            // shown by swapping whole pictures, one name per whole percent. Example: num 50 gives
            // img/status50.png, and num 33.3 gives img/status33.png.
            string source = "img/status" + Math.Round(num).ToString() + ".png";


            System.Windows.Media.Imaging.BitmapImage imgStatus = null;
            imgStatus = new System.Windows.Media.Imaging.BitmapImage();
            // UriSource must be set between BeginInit and EndInit, as BitmapImage requires for its
            // initialization properties; EndInit then loads the picture from the relative URI.
            imgStatus.BeginInit();
            imgStatus.UriSource = new System.Uri(source, System.UriKind.Relative);
            imgStatus.EndInit();

            // Assigning the new bitmap replaces the previous bar image, so each call rebuilds the
            // image rather than changing the old one.
            imgHorzFieldOfView.Source = (System.Windows.Media.ImageSource)imgStatus;
        }
    }
}
