/*
 * A dialog that lets the user pick a projector from a network discovery list, type an IP address,
 * or choose none, then fills the PJModelInfo passed to its constructor. Discovery runs on a
 * BackgroundWorker, started once by init and again by the Find button. m_discRunningFlg stops runs
 * from overlapping, and the completion handler rebuilds the list from PJDiscovery's results. The
 * OK handler checks the choice and queries the projector over TCP with ConnectTCP_GetModelInfo. It
 * rejects IDs outside fixed sets, derives resolution and lens values, looks them up in
 * ProjectorDatabase, and writes the results before closing with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Net;

namespace ProjectorWarpingTool
{
	/// <summary>
	/// SelectProjector.xaml の相互作用ロジック
	/// </summary>
	public partial class SelectProjector : Window
	{
		/// <summary>
		/// The row shape shown in the projector list. It holds the three strings read from each
		/// discovered PJProjectorInfo.
		/// </summary>
		private class DiscoveryListItem{
			public string	IPAddr { get; set;}
			public string	PjtName { get; set;}
			public string	ModelName { get; set;}
		}

		// Discovery関連
		private ProjectorCommon.PJDiscovery				m_discCtrl = new ProjectorCommon.PJDiscovery();
		/// <summary>
		/// Created in init. A null DoWork argument runs automatic discovery, and a two-element
		/// ArrayList of address strings runs the address-based path.
		/// </summary>
		private System.ComponentModel.BackgroundWorker	m_backgroundWorker_disc;
		/// <summary>
		/// True from RunWorkerAsync until the completion handler or window close clears it. It is
		/// checked before each start because RunWorkerAsync throws when the worker is already busy.
		/// </summary>
		private bool									m_discRunningFlg;

		/// <summary>
		/// Written only by btnOK_Click, so assigning it after init does not affect the first
		/// discovery run.
		/// </summary>
		private ProjectorCommon.PJModelInfo				m_pjModelInfo;

		public SelectProjector(ref ProjectorCommon.PJModelInfo pjModelInfo)
		{
			this.InitializeComponent();

			this.radioList.IsChecked = true;		//	リストから選択する
			this.radioManual.IsChecked = false;		//	手動で指定する
			this.btnFind.IsEnabled = true;
			this.listvwProjector.IsEnabled = true;
			this.textIPaddress.IsEnabled = false;
			this.comboWarpMapVersion.SelectedIndex = 0;
			this.comboWarpMapVersion.IsEnabled = false;

			// Must be set before init so that the first discovery run already uses the switch.
			this.m_discCtrl.m_enableDraviriaModel = App.CmdLine_EnableDraviriaModel;

			init();

			// Removing the first combo entry shifts every index down by one; btnOK_Click adds one
			// back so that both layouts reach the same switch cases.
			if (!App.CmdLine_EnableDraviriaModel) {
				this.comboWarpMapVersion.Items.RemoveAt(0);
				this.comboWarpMapVersion.SelectedIndex = 0;
    		}
			
			this.m_pjModelInfo = pjModelInfo;
		}

		/// <summary>
		/// Returns false without starting discovery if PJDiscovery.init fails; in that case the
		/// Find button stays enabled from the constructor.
		/// </summary>
		public bool init()
		{
			bool ret = false;
			
			// スレッドの状態の初期化
			this.m_discRunningFlg = false;

			// Each call makes a new worker, so the handlers below are attached once to this
			// instance.
			this.m_backgroundWorker_disc = new System.ComponentModel.BackgroundWorker();
			this.m_backgroundWorker_disc.WorkerReportsProgress = true;			// 進捗状態を報告するかどうかを示す値
			this.m_backgroundWorker_disc.WorkerSupportsCancellation = true;		// 非同期処理がキャンセルに対応しているかどうかを示す値
			this.m_backgroundWorker_disc.DoWork += 
				new DoWorkEventHandler(this.disc_DoWork);						// バックグラウンド処理
			this.m_backgroundWorker_disc.RunWorkerCompleted += 
				new RunWorkerCompletedEventHandler(this.disc_RunWorkerCompleted);// 完了通知
			
			if (!this.m_discCtrl.init()) {
				return	ret;
			}

			// スレッド2の開始
			if (!this.m_discRunningFlg) {
				// 別スレッドの開始
				this.m_backgroundWorker_disc.RunWorkerAsync();

				// 実行中フラグをON
				this.m_discRunningFlg = true;
				// Find stays disabled while discovery runs; the completion handler enables it
				// again only in list mode.
				this.btnFind.IsEnabled = false;
			}
			ret = true;
			return	ret;
		}

		/// <summary>
		/// 取得したプロジェクタ一覧を返す
		/// </summary>
		/// <param name="pjtInfoList">[out]	プロジェクタ情報のリスト</param>
		/// <returns>プロジェクタの台数</returns>
		public int	getPjtInfoList(ref ProjectorCommon.PJProjectorInfo[] pjtInfoList)
		{
			//	プロジェクタ情報が取得できない場合は0を返す
			if (this.m_discCtrl.getPjtNum() == 0) {
				// A null array with a zero count, so callers must check the count before indexing.
				pjtInfoList = null;
				return 0;
			}

			// 配列を作成する
			pjtInfoList = new ProjectorCommon.PJProjectorInfo[this.m_discCtrl.getPjtNum()];
			int idx = 0;
			// The count is read again on each pass, while the array size comes from the earlier
			// call.
			for (idx = 0; idx < this.m_discCtrl.getPjtNum(); idx++) {
				ProjectorCommon.PJProjectorInfo	pjInfo;

				pjInfo = this.m_discCtrl.getPjtInfo(idx);
				pjtInfoList[idx] = pjInfo;
			}

			return	this.m_discCtrl.getPjtNum();
		}

		/// <summary>
		/// Discoveryを別スレッドで実行する
		/// </summary>
		/// <param name="sender">BackgroundWorkerクラスのオブジェクト</param>
		/// <param name="e">DoWorkEventArgsクラスのインスタンス</param>
		private void disc_DoWork(object sender, DoWorkEventArgs e)
		{
			// BackGroundWorkerからの引数なしで呼ばれた場合は従来方式(自動検出)を行う
			if (e.Argument == null) {
				// The worker and its event args go to PJDiscovery so it can act on them during the
				// run.
				this.m_discCtrl.start(sender as BackgroundWorker, e);
			} else {
				// BackGroundWorkerからの引数ありで呼ばれた場合はIPアドレスによる接続を行う
				System.Collections.ArrayList paramList = e.Argument as System.Collections.ArrayList;
				// Exactly two entries are expected, IP first and DNS second. Anything else throws,
				// and BackgroundWorker passes that exception to the completion handler as e.Error.
				if (paramList.Count != 2) {
					throw	new Exception("");
				}
				string strIPAddr  = paramList[0] as string;
				string strDNSAddr = paramList[1] as string;

				// BackGroundWorkerからの引数ありで呼ばれた場合はIPアドレスによる接続を行う
				this.m_discCtrl.startWithIPAddr(sender as BackgroundWorker, e, strIPAddr, strDNSAddr);
			}
		}

		/// <summary>
		/// Discoveryの完了通知
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void disc_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			//	エラーがあった場合は何もしない
			if (e.Error != null) {
				//	台数選択フラグをOFF
				this.m_discRunningFlg = false;
				// On error the list is not rebuilt, and the Find button is not enabled again here.
				return;
			}

			//	キャンセルの時
			if (e.Cancelled) {
				//	台数選択フラグをOFF
				this.m_discRunningFlg = false;
			}

			// Only in list mode, because the user may have switched to manual or none during the
			// run, and those modes keep Find disabled.
			if (this.radioList.IsChecked == true) {
				//	検索ボタン表示
				this.btnFind.IsEnabled = true;
			}

			//	一覧再構成
			ProjectorCommon.PJProjectorInfo[]	pjtInfoList = null;
			// With zero projectors the old DataContext remains, so the results of an earlier run
			// stay on screen.
			if (getPjtInfoList(ref pjtInfoList) > 0) {
				CollectionViewSource viewSource = new CollectionViewSource();
				ObservableCollection<DiscoveryListItem> c = new ObservableCollection<DiscoveryListItem>();
				for (int i=0; i < pjtInfoList.Length; i++) {
					ProjectorCommon.PJProjectorInfo	pjtInfo = pjtInfoList[i];
					c.Add(new DiscoveryListItem() {IPAddr=pjtInfo.getIPAddr(), PjtName=pjtInfo.getPjtName(), ModelName=pjtInfo.getModelName()});
				}
				viewSource.Source = c;
				this.listvwProjector.DataContext = viewSource;
			}

			//	選択アイテムのクリア
			this.listvwProjector.SelectedIndex = -1;

			//	台数選択フラグをOFF
			this.m_discRunningFlg = false;
		}


		/// <summary>
		/// 「台数選択」ボタン押下時の処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnFind_Click(object sender, RoutedEventArgs e)
		{
			// スレッドの開始
			if (!this.m_discRunningFlg)
			{
				// 別スレッドの開始
				this.m_backgroundWorker_disc.RunWorkerAsync();	// ここでdisc_DoWorkが開始

				// 実行中フラグをON
				this.m_discRunningFlg = true;
				// Disabled here and enabled again by the completion handler, so the user cannot
				// start a second run while one is busy.
				this.btnFind.IsEnabled = false;
			}
		}

		/// <summary>
		/// 「OK」ボタン押下時の処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			// ipAddr stays null in none mode, which skips the TCP query block below.
			IPAddress	ipAddr = null;
			String		pjName = "";

			//	ジオメトリックタイプ
			Int32		nGeoType = -1;
			//	ジオメトリックタイプ歪み補正モードの取得
			if (this.radioList.IsChecked == true) {			//	リストから選択した場合
				// Holds the number of selected rows, not a position. Zero, one and more each take
				// their own branch.
				Int32 index = this.listvwProjector.SelectedItems.Count;
				if (index == 0) {
					//	「台数選択」ボタンが押下されていない、またはプロジェクタが計測できなかった場合
					CustomMsgBox.Show(this, ProjectorWarpingTool.Properties.Resources.Message48, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				} else if (index == 1) {						//	1つ選択されている
					DiscoveryListItem item = (DiscoveryListItem) (listvwProjector).SelectedItem;

					// TryParse alone also accepts short or IPv6 forms, so the split check below is
					// needed as well.
					if (!IPAddress.TryParse(item.IPAddr, out ipAddr)) {
						//	IPアドレスのパースに失敗
						CustomMsgBox.Show(this, ProjectorWarpingTool.Properties.Resources.Message58, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
						return;
					}
					if (item.IPAddr.Split('.').Length != 4) {
						//	IPアドレスのセグメントが4つ無い
						CustomMsgBox.Show(this, ProjectorWarpingTool.Properties.Resources.Message58, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
						return;
					}
					// Rebuilds the address from the four segments, with byte.Parse reading each
					// one as a decimal number.
					ipAddr = new IPAddress(item.IPAddr.Split('.').Select(t => byte.Parse(t)).ToArray());
					pjName	= item.PjtName;

				} else {										//	複数選択されている
					//	2つ以上のプロジェクタが選択された場合
					CustomMsgBox.Show(this, ProjectorWarpingTool.Properties.Resources.Message49, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}
			} else if (this.radioManual.IsChecked == true) {	//	手動で指定する場合
				// An empty field is reported with its own message before any parsing.
				if (this.textIPaddress.Text.Length == 0) {
					//	IPアドレスの指定が空
					CustomMsgBox.Show(this, ProjectorWarpingTool.Properties.Resources.Message50, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}

				if (!IPAddress.TryParse(this.textIPaddress.Text, out ipAddr)) {
					//	IPアドレスのパースに失敗
					CustomMsgBox.Show(this, ProjectorWarpingTool.Properties.Resources.Message58, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}
				if (this.textIPaddress.Text.Split('.').Length != 4) {
					//	IPアドレスのセグメントが4つ無い
					CustomMsgBox.Show(this, ProjectorWarpingTool.Properties.Resources.Message58, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}
				// Same rebuild as in list mode. In manual mode the projector name is left empty,
				// because no list row supplies one.
				ipAddr = new IPAddress(this.textIPaddress.Text.Split('.').Select(t => byte.Parse(t)).ToArray());

				//	機種名は復帰しない
				pjName	= "";

			} else if (this.radioNone.IsChecked == true) {		//	指定しない場合
				ipAddr = null;
				// None mode writes its settings straight into m_pjModelInfo, and no projector is
				// queried because ipAddr is null.
				this.m_pjModelInfo.setIPaddress("");
				pjName	= "";
				this.m_pjModelInfo.setProjectorName(pjName);
				this.m_pjModelInfo.setResolutionFlag(false);	//	一応、falseにしておく
				this.m_pjModelInfo.setLensType(-1);
				this.m_pjModelInfo.setLensTypeFlag(false);		//	一応、falseにしておく

				int	nComboIndex = this.comboWarpMapVersion.SelectedIndex;
				if(App.CmdLine_EnableDraviriaModel){
					nComboIndex = this.comboWarpMapVersion.SelectedIndex;
    			}else{
					// Realigns the shifted indices. For example, the first visible entry (index 0)
					// becomes case 1, and no selection (-1) becomes case 0.
					nComboIndex = this.comboWarpMapVersion.SelectedIndex+1;
    			}
				// Each case sets the geometric type, warp map version and model type together. The
				// default case is reached, for example, by -1 when the switch is on and nothing is
				// selected.
				switch (nComboIndex) {
					case 0:
						nGeoType = 0;										//	なし
						this.m_pjModelInfo.setWarpMapVersion(1);
						this.m_pjModelInfo.setProjectorModelType(-1);
						break;
					case 1:
						nGeoType = 1;
						this.m_pjModelInfo.setWarpMapVersion(2);
						this.m_pjModelInfo.setProjectorModelType(-1);
						break;
					case 2:
						nGeoType = 1;
						this.m_pjModelInfo.setWarpMapVersion(3);
						this.m_pjModelInfo.setProjectorModelType(0);
						break;
					case 3:
						nGeoType = 3;										//	その他
						this.m_pjModelInfo.setWarpMapVersion(4);
						this.m_pjModelInfo.setProjectorModelType(-1);
						break;
					default:
						nGeoType = 1;
						this.m_pjModelInfo.setWarpMapVersion(-1);
						this.m_pjModelInfo.setProjectorModelType(-1);
						break;
				}
				this.m_pjModelInfo.setGeometricType(nGeoType);
				// The model ID stays -1 here and below, so none of the model-specific branches
				// later in this method match.
				this.m_pjModelInfo.setModelID(-1);
			}
			
			//	プロジェクタに接続して情報を取得する
			Int32	nModelID		= -1;
			// -1 means "not obtained", and each value is checked on its own below.
			Int32	nCurResID		= -1;
			Int32	nLensType		= -1;
			Int32	nTotalImageSize	= -1;
			Int32	nVideoInput		= -1;
			Int32	nShutter		= -1;

			//	IPアドレスが取得できた場合にプロジェクタ情報を取得する
			if (ipAddr != null) {
				// Fills four values by ref and may replace nGeoType. The checks below treat any
				// value still at -1 as not read.
				this.m_discCtrl.ConnectTCP_GetModelInfo(ipAddr, ref nModelID, ref nCurResID, ref nLensType, ref nTotalImageSize, ref nGeoType);

				//	モデルIDが取得できていた場合
				if (nModelID != -1) {
					// A model ID outside this fixed set stops the dialog before the IP address and
					// ID are stored.
					if ((nModelID != 0x8051) && (nModelID != 0x5091)
						&& (nModelID != 0x5092) && (nModelID != 0x50D2)
						&& (nModelID != 0x50D1) && (nModelID != 0x8052) && (nModelID != 0x80C9) 
						&& (nModelID != 0xA051) && (nModelID != 0xA069) 
						&& (nModelID != 0xB052) && (nModelID != 0xB051)
						) {
						//	指定した機種ではない
						CustomMsgBox.Show(this, ProjectorWarpingTool.Properties.Resources.Message54, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
						return;
					}

					//	マルチ基板の判別
					if (nModelID == 0xA069) {
						// Only this one model ID sets the board flag.
						this.m_pjModelInfo.setMultimediaBoardFlag(true);
					} else {
						this.m_pjModelInfo.setMultimediaBoardFlag(false);
					}

					//	マップバージョンの決定
					switch (nModelID) {
						case 0x8051:
							this.m_pjModelInfo.setWarpMapVersion(1);
							break;
						case 0x5091:
						case 0x5092:
						case 0x50D1:
						case 0x50D2:
						case 0x8052:
						case 0xA051:
						case 0xB051:
						case 0xB052:
							this.m_pjModelInfo.setWarpMapVersion(2);
							break;
						case 0xA069:
							this.m_pjModelInfo.setWarpMapVersion(3);
							break;
						case 0x80C9:
							//	デルタモデル
							this.m_pjModelInfo.setWarpMapVersion(4);
							break;
						default:
							//	いずれにも当てはまらなかった
							this.m_pjModelInfo.setWarpMapVersion(-1);
							break;
					}
					//	Deltaモデル
					if (nModelID == 0x80C9) {
						this.m_pjModelInfo.m_bDeltaModelFlag = true;
						// The service IP is copied from the discovery controller only for this
						// model ID.
						this.m_pjModelInfo.m_ServiceIP = this.m_discCtrl.m_ServiceIP;
					} else {
						this.m_pjModelInfo.m_bDeltaModelFlag = false;
					}

					//	D3フラグの判定
					if ((nModelID == 0x5091) || (nModelID == 0x5092)) {
						this.m_pjModelInfo.setD3Flag(false);
					} else if ((nModelID == 0x50D1) ||
								(nModelID == 0x50D2)) {
						this.m_pjModelInfo.setD3Flag(true);					//	D3フラグをONにする
					} else {
						this.m_pjModelInfo.setD3Flag(false);
					}
				}

				//	現在解像度が取得できた場合
				if (nCurResID != -1) {
					//	解像度の判別
					nVideoInput = (nCurResID & 0xF800) >> 11;

					//	3LCD/DLP両対応で解像度判定
					if ((nVideoInput != 1) && (nVideoInput != 2)
														&& (nVideoInput != 4) && (nVideoInput != 5)) {
						//	指定した機種ではない
						CustomMsgBox.Show(this, ProjectorWarpingTool.Properties.Resources.Message54, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
						return;
					}
					// For these four model IDs, input code 5 is refused as well.
					if ((nModelID == 0xA051) || (nModelID == 0xA069) 
					||	(nModelID == 0xB051) || (nModelID == 0xB052)) {
						if (nVideoInput == 5) {
							//	FHDに対応していない機種の場合
							CustomMsgBox.Show(this, ProjectorWarpingTool.Properties.Resources.Message54, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
							return;
						}
					}
				}

				//	レンズタイプが取得できた場合
				if (nLensType != -1) {
					// The low byte of the lens type is checked. With the switch on, the accepted
					// set grows from two values to four.
					nShutter = (nLensType & 0xFF);
					if (App.CmdLine_EnableDraviriaModel) {
						if ((nShutter != 0x12) && (nShutter != 0x02) && (nShutter != 0x00) && (nShutter != 0x10)) {
							//	指定した機種ではない
							CustomMsgBox.Show(this, ProjectorWarpingTool.Properties.Resources.Message54, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
							return;
						}
					} else {
						if ((nShutter != 0x12) && (nShutter != 0x02)) {
							//	指定した機種ではない
							CustomMsgBox.Show(this, ProjectorWarpingTool.Properties.Resources.Message54, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
							return;
						}
					}
				}
				
				//	情報が取得できなかった場合
				if ((nModelID == -1) && (nCurResID == -1) && (nLensType == -1)) {
					//	プロジェクタ情報が取得できませんでした
					CustomMsgBox.Show(this, ProjectorWarpingTool.Properties.Resources.Message53_1 + "\n" + ProjectorWarpingTool.Properties.Resources.Message53_2, ProjectorWarpingTool.Properties.Resources.MainWindow_Title, MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}

				//	IPアドレスと機種名をセットする
				this.m_pjModelInfo.setIPaddress(ipAddr.ToString());
				this.m_pjModelInfo.setProjectorName(pjName);

				//	モデルIDをセットする
				this.m_pjModelInfo.setModelID(nModelID);
			}

			//	データベース
			WarpMapMaker2.ProjectorDatabase projDB = new WarpMapMaker2.ProjectorDatabase();
			
			//	解像度
			int		nHResolution = 1920;
			// The 1920×1200 default with fHD false is used for an unknown input code, including
			// none mode, where nVideoInput stays -1.
			int		nVResolution = 1200;
			Boolean	fHD = false;
			this.m_pjModelInfo.setResolutionFlag(false);		//	一応、falseにしておく
			this.m_pjModelInfo.setLensTypeFlag(false);			//	一応、falseにしておく

			switch(nVideoInput) {
				case 1:		//	XGA
					nHResolution = 1024;
					nVResolution = 768;
					fHD = true;
					break;
				case 2:		//	WXGA
					nHResolution = 1280;
					nVResolution = 800;
					fHD = true;
					break;
				case 4:		//	WUXGA
					nHResolution = 1920;
					nVResolution = 1200;
					fHD = true;
					break;
				case 5:		//	FHD
					nHResolution = 1920;
					nVResolution = 1080;
					fHD = true;
					break;
				default:	//	非対応
					nHResolution = 1920;
					nVResolution = 1200;
					fHD = false;
					break;
			}
			//	レンズタイプ
			int	nLensIndex = 0;
			Boolean	fLens = false;

			// A negative size means no lens value was read, so a default is chosen from the
			// geometric type, model ID and map version, and fLens false records that. For example,
			// type 1 with ID 0x8052 gives 0x13, and none-mode case 0 (type 0) gives 0x03.
			if (nTotalImageSize < 0) {
				fLens = false;
				if (nGeoType == 1) {
					if ((nModelID == 0xA051) || (nModelID == 0xA069) || (nModelID == 0xB052) || (nModelID == 0xB051)) {
						//	3LCD、DLP共通で
						nTotalImageSize = 0;
					} else if (nModelID == 0x8052) {
						nTotalImageSize = 0x13;
					} else if (this.m_pjModelInfo.getWarpMapVersion() == 3) {
						nTotalImageSize = 0;
					} else {
						nTotalImageSize = 0x02;
					}
				} else if ((nGeoType == 2) || (nGeoType == 3)) {
					//	その他
					nTotalImageSize = 0x13;
				} else {
					//	なし
					nTotalImageSize = 0x03;
				}
			} else {
				fLens = true;
			}

			//	プロジェクタ情報からデータベースIDを求める
			nLensIndex = projDB.ConvertQueryToDatabaseID(nGeoType, nHResolution, nVResolution, nTotalImageSize, this.m_pjModelInfo.getWarpMapVersion());
			
			//	解像度 H横
			this.m_pjModelInfo.setHorizontalResolution(projDB.Database[nLensIndex].HorizontalResolution);
			//	解像度 V縦
			this.m_pjModelInfo.setVerticalResilution(projDB.Database[nLensIndex].VerticalResolution);
			//	水平オフセット
			this.m_pjModelInfo.setHorizontalOffset(projDB.Database[nLensIndex].HorizontalOffset);
			//	垂直オフセット
			this.m_pjModelInfo.setVerticalOffset(projDB.Database[nLensIndex].VerticalOffset);
			//	画角 標準
			this.m_pjModelInfo.setFieldOfView(Math.Round(projDB.Database[nLensIndex].FieldOfView));
			//	画角 ワイド
			this.m_pjModelInfo.setFieldOfViewWide(projDB.Database[nLensIndex].FieldOfViewWide);
			//	画角  テレ
			this.m_pjModelInfo.setFieldOfViewTele(projDB.Database[nLensIndex].FieldOfViewTele);
			//	解像度が有効かどうか
			this.m_pjModelInfo.setResolutionFlag(fHD);
			//	レンズタイプの有効無効設定
			this.m_pjModelInfo.setLensTypeFlag(fLens);
			//	レンズタイプ
			this.m_pjModelInfo.setLensType(nTotalImageSize);
			//	ジオメトリックタイプ
			this.m_pjModelInfo.setGeometricType(nGeoType);
			// Model type is 0 for these four IDs or for map version 3, and -1 otherwise. In none
			// mode this gives the same result the switch set, since only its map-version-3 case
			// used 0.
			if ((nModelID == 0xA051) || (nModelID == 0xA069) || (nModelID == 0xB052) || (nModelID == 0xB051)) {
				//	3LCD、DLP共通で
				this.m_pjModelInfo.setProjectorModelType(0);
    		}else if(this.m_pjModelInfo.getWarpMapVersion()==3){
				this.m_pjModelInfo.setProjectorModelType(0);
			}else{
				this.m_pjModelInfo.setProjectorModelType(-1);
			}

			//	ダイアログを閉じる
			DialogResult = true;
			// Reached only when every check passed, so a false or unset DialogResult tells the
			// caller that nothing complete was written.
			Close();
		}

		/// <summary>
		/// 「キャンセル」ボタン押下時の処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}


		/// <summary>
		/// ウインドウ終了時の処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_Closed(object sender, EventArgs e)
		{
			// Runs however the window closes, whether by OK, Cancel or the title bar, so the
			// discovery controller's close is always called.
			this.m_discCtrl.close();
			this.m_discRunningFlg = false;
		}

		/// <summary>
		/// Each radio handler enables only the controls of its own mode, while btnOK_Click decides
		/// the mode from the radio states.
		/// </summary>
		private void radioList_Click(object sender, RoutedEventArgs e)
		{
			this.btnFind.IsEnabled = true;
			this.listvwProjector.IsEnabled = true;
			this.textIPaddress.IsEnabled = false;
			this.comboWarpMapVersion.IsEnabled = false;
		}

		private void radioManual_Click(object sender, RoutedEventArgs e)
		{
			this.btnFind.IsEnabled = false;
			// Clearing the selection keeps a stale list row from showing once the list is
			// disabled.
			this.listvwProjector.SelectedIndex = -1;
			this.listvwProjector.IsEnabled = false;
			this.textIPaddress.IsEnabled = true;
			this.comboWarpMapVersion.IsEnabled = false;
		}

		private void radioNone_Click(object sender, RoutedEventArgs e)
		{
			this.btnFind.IsEnabled = false;
			this.listvwProjector.SelectedIndex = -1;
			this.listvwProjector.IsEnabled = false;
			this.textIPaddress.IsEnabled = false;
			// Only none mode uses the map-version combo, so it is enabled only here.
			this.comboWarpMapVersion.IsEnabled = true;
		}

		#region ListViewのソート関連
		/// <summary>
		/// ListViewのカラムクリック時のイベントハンドラ
		/// </summary>
		/// <param name="sender">GridViewColumnHeader自身</param>
		/// <param name="e">RoutedEvent引数</param>
		private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
		{
			// The header's Tag holds the DiscoveryListItem property name to sort by.
			var headerClicked = (sender as GridViewColumnHeader).Tag as String;

			// ソート
			SortListView(this.listvwProjector, headerClicked, false);
		}

		/// <summary>
		/// 対象のListViewを、指定した項目で昇順・降順のソートを行う
		/// </summary>
		/// <param name="listView">ソートする対象のListView</param>
		/// <param name="headerTagName">ソートする項目のGridViewColumnHeaderに設定したTag値</param>
		/// <param name="IsMultiSort">複数ソートをサポートする場合はtrue</param>
		public void SortListView(ListView listView, string headerTagName, bool IsMultiSort)
		{
			// An empty list has nothing to sort.
			if (listView.Items == null || listView.Items.Count == 0) return;

			// 直前に指定された項目のソート方向を取得し、反転させる
			var sortDescs = listView.Items.SortDescriptions.Where(x => x.PropertyName == headerTagName);
			ListSortDirection listSortDirection;
			if (sortDescs.Count() == 0) {
				listSortDirection = ListSortDirection.Descending;
			} else {
				listSortDirection = sortDescs.First().Direction == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
				// The old entry is removed before the new one is added, so each column appears at
				// most once.
				listView.Items.SortDescriptions.Remove(sortDescs.First());
			}

			// ソートの実行
			if (IsMultiSort == false) listView.Items.SortDescriptions.Clear();
			listView.Items.SortDescriptions.Add(new SortDescription(headerTagName, listSortDirection));
		}
		#endregion
	}
}
