namespace AWS_Sensor
{
    /// <summary>
    /// Selects the aggregation asked of CloudWatch for each metric.
    /// </summary>
    enum eStatistics
    {
        /// <summary>
        /// Sum comes first, so it is the value of an unset field.
        /// </summary>
        Sum, //Sum is default
        Average,
        Minimum,
        Maximum
    }
}
