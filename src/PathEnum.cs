namespace Common.Log
{
    /// <summary>
    /// 自定义日志文件夹名称 方便查看那个地方报出的错误
    /// </summary>
    public enum PathEnum
    {
        //默认路径枚举
        /// <summary>
        /// 未知文件夹
        /// </summary>
        Unknown,
        /// <summary>
        /// 图像质量
        /// </summary>
        ImageQuality,
        /// <summary>
        /// Gamma校正
        /// </summary>
        GammaCalibration,
        /// <summary>
        /// 热调
        /// </summary>
        HotTemp,
        /// <summary>
        /// RL校正
        /// </summary>
        RL,
        /// <summary>
        /// Gamma矫正
        /// </summary>
        GammaCorrect
    }
}
