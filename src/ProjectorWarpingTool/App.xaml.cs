/*
 * Starts the WPF application by hand and keeps it to one running instance. Main reads three
 * command-line switches into static flags that later windows read, then runs the app. The startup
 * handler tries to take a named mutex and shows the main window only if it gets it. The exit
 * handler releases the mutex again.
 */
using System;
using System.Windows;
using System.Threading;

namespace ProjectorWarpingTool
{
	/// <summary>
	/// App.xaml の相互作用ロジック
	/// </summary>
	public partial class App : Application
	{
		// 二重起動防止のために使用
		private static Mutex mutex = null;

		// コマンドライン文字列を格納する変数
		public static bool CmdLine_DraviriaLimitter;
		public static bool CmdLine_DisableSendLimit;
		public static bool CmdLine_EnableDraviriaModel;

		/// <summary>
		/// アプリケーション起動時のイベントハンドラ
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Application_Startup(object sender, StartupEventArgs e)
		{
			// The mutex is created unowned and shared by name across processes, so WaitOne alone
			// decides which instance owns it.
			App.mutex = new Mutex(false, "ProjectorWarpingTool");
			// A zero timeout makes a second instance fail at once instead of waiting for the first
			// one to exit.
			if (!mutex.WaitOne(0, false))
			{
				// mutexが取れない場合は多重起動されているため終了
				mutex.Close();
				// Clearing the field makes Application_Exit skip ReleaseMutex for a mutex this
				// process never owned.
				mutex = null;
				Shutdown();
				return;
			}
			new MainWindow().Show();
		}

		/// <summary>
		/// アプリケーション終了時のイベントハンドラ
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Application_Exit(object sender, ExitEventArgs e)
		{
			if (mutex != null)
			{
				mutex.ReleaseMutex();
				mutex.Close();
			}
		}

		/// <summary>
		/// アプリケーション起動時の開始処理
		/// </summary>
		/// <param name="args"></param>
		[STAThread]
		public static void Main(string[] args)
		{
			// コマンドライン文字列を格納する変数
			CmdLine_DraviriaLimitter = false;
			CmdLine_DisableSendLimit = false;
			CmdLine_EnableDraviriaModel = false;
			
			// Each switch must match exactly and is case-sensitive. Unknown arguments are ignored
			// and repeats are harmless. The flags are set before InitializeComponent and Run, so
			// every window built later sees them.
			foreach(string s in args) {
				if (s == "-DraviriaLimitter") {
					CmdLine_DraviriaLimitter = true;
				}
				if (s == "-DisableSendLimit") {
					CmdLine_DisableSendLimit = true;
				}
				if (s == "-EnableDraviriaModel") {
					CmdLine_EnableDraviriaModel = true;
				}
			}

			// アプリケーションの起動
			App app = new App();

			app.InitializeComponent();
			app.Run();
		}
	}
}
