namespace WarpMapMaker2
{
    /// <summary>
    /// Sizeクラスはビジュアルオブジェクトのサイズ情報を保持する
    /// </summary>
    public sealed class SizeSetting
    {
        //----------

        private double width;
        private double height;

        /// <summary>
        /// Sizeクラスのインスタンスを初期化する
        /// </summary>
        public SizeSetting()
        {

        }

        /// <summary>
        /// Sizeクラスのインスタンスを初期化する
        /// </summary>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        public SizeSetting(double width, double height)
        {
            this.width = width;
            this.height = height;
        }
        //----------

        /// <summary>
        /// 幅
        /// </summary>
        public double Width
        {
            get { return width; }
            set { width = value; }
        }

        /// <summary>
        /// 高さ
        /// </summary>
        public double Height
        {
            get { return height; }
            set { height = value; }
        }
    }
}
