namespace fs
{
    using UnityEngine;

    /// <summary>
    /// PathMover的一个移动路径点
    /// </summary>
    public class PathPoint
    {
        /// <summary>
        /// 位置
        /// </summary>
        public Vector3 position;

        /// <summary>
        /// 是否使用指定方向
        /// </summary>
        public bool useLookDirection = false;

        /// <summary>
        /// 朝向
        /// </summary>
        public Vector3 lookDirection = Vector3.zero;

        /// <summary>
        /// 移动所需时间
        /// </summary>
        public float movingTime = 0f;

        /// <summary>
        /// 是否使用曲线
        /// </summary>
        public bool useCurve = false;

        /// <summary>
        /// 曲线信息
        /// </summary>
        public AnimationCurve animationCurve = null;
    }
}
