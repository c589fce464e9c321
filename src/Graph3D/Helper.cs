namespace Graph3D
{
    public static class Helper
    {
        /// <summary>
        /// Maps value linearly from [fromMin, fromMax] onto [toMin, toMax].
        /// </summary>
        public static float MapRange(float value, float fromMin, float fromMax, float toMin, float toMax)
        {
            return (value - fromMin) / (fromMax - fromMin) * (toMax - toMin) + toMin;
        }
    }
}
