using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using ProjectorCommon;

namespace ProjectorWarpingTool
{
    /// <summary>
    /// Starts the jobs whose completion handlers stand in the other files: sending a warp or blend
    /// map to a store, selecting the active warp map and the blending mode. The menu item or
    /// button's Tag is the store or mode number.
    /// </summary>
    public partial class MainWindow : Window
    {
        private void Menu_Projector_Send_Warp(object sender, RoutedEventArgs e)
        {
            int storeNo = int.Parse((string)((FrameworkElement)sender).Tag);
            RunWorkerCompletedEventHandler[] completed = { ftp_RunWorkerCompleted_SendWarp1, ftp_RunWorkerCompleted_SendWarp2, ftp_RunWorkerCompleted_SendWarp3 };
            SendMap(storeNo, "WarpMap_Save" + storeNo, completed[storeNo - 1]);
        }

        private void Menu_Projector_Send_Blend(object sender, RoutedEventArgs e)
        {
            int storeNo = int.Parse((string)((FrameworkElement)sender).Tag);
            RunWorkerCompletedEventHandler[] completed = { ftp_RunWorkerCompleted_SendBlend1, ftp_RunWorkerCompleted_SendBlend2, ftp_RunWorkerCompleted_SendBlend3 };
            SendMap(storeNo, "BlendMap_Save" + storeNo, completed[storeNo - 1]);
        }

        private void Menu_Projector_SelectWarpMap(object sender, RoutedEventArgs e)
        {
            if (CanStartTransfer())
            {
                RunTransfer("WarpMap_Select" + (string)((FrameworkElement)sender).Tag, ftp_RunWorkerCompleted_SelectWarpMap);
            }
        }

        private void Menu_Projector_SelectBlendingMode(object sender, RoutedEventArgs e)
        {
            if (CanStartTransfer())
            {
                RunTransfer("BlendingMode_Select" + (string)((FrameworkElement)sender).Tag, ftp_RunWorkerCompleted_SelectBlendingMode);
                ShowSendingMsg();
            }
        }

        /// <summary>
        /// Writes the files to send, then sends them as Menu_Projector_Load_Warp1 loads.
        /// </summary>
        private void SendMap(int saveNumber, string process, RunWorkerCompletedEventHandler completed)
        {
            if (!CanStartTransfer())
            {
                return;
            }
            CreateTemporaryFile(saveNumber);
            // The preview timer waits for the transfer; the completion handler restarts it.
            if (this.bPreviewMode && this.pjTimer.IsEnabled)
            {
                this.pjTimer.Stop();
            }
            RunTransfer(process, completed);
            ShowSendingMsg();
        }

        private bool CanStartTransfer()
        {
            return mainToolBar1.IsEnabled && this.world != null && !this.bInitializing && !this.m_ftpRunningFlg;
        }

        /// <summary>
        /// Runs ftp_DoWork on a new worker with the process name, the projector's address and the
        /// geometric type; only one transfer runs at a time.
        /// </summary>
        private void RunTransfer(string process, RunWorkerCompletedEventHandler completed)
        {
            this.m_backgroundWorker = new BackgroundWorker();
            this.m_backgroundWorker.WorkerReportsProgress = true;
            this.m_backgroundWorker.WorkerSupportsCancellation = true;
            this.m_backgroundWorker.DoWork += new DoWorkEventHandler(ftp_DoWork);
            this.m_backgroundWorker.RunWorkerCompleted += completed;

            ArrayList arg = new ArrayList();
            arg.Add(process);
            arg.Add(m_pjModelInfo.getIPaddress());
            arg.Add(m_pjModelInfo.getGeometricType().ToString());
            this.m_backgroundWorker.RunWorkerAsync(arg);
            this.m_ftpRunningFlg = true;
        }

        /// <summary>
        /// Shows the sending note and disables the window until the completion handler closes it.
        /// </summary>
        private void ShowSendingMsg()
        {
            this.sendingMsg = new SendingMsg();
            this.sendingMsg.Owner = this;
            this.sendingMsg.labelMessage.Content = Properties.Resources.Message_Loading;
            this.sendingMsg.Show();
            this.IsEnabled = false;
        }

        private void ftp_RunWorkerCompleted_SelectBlendingMode(object sender, RunWorkerCompletedEventArgs e)
        {
            this.IsEnabled = true;
            sendingMsg.Close();
            this.m_ftpRunningFlg = false;
            if (e.Error != null)
            {
                return;
            }

            switch ((WarpMapSelectResult)e.Result)
            {
                case WarpMapSelectResult.IPAddress_Invalid:
                    CustomMsgBox.Show(this, Properties.Resources.Message10, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSelectResult.GetPowerStatus_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message32, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSelectResult.PowerStatus_NotOn:
                    CustomMsgBox.Show(this, Properties.Resources.Message33, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case WarpMapSelectResult.SetWarpingMode_Fail:
                    CustomMsgBox.Show(this, Properties.Resources.Message52, Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
            }
        }
    }
}
