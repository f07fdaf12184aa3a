namespace AWS_Sensor
{
    /// <summary>
    /// One CloudWatch metric and the statistic it is aggregated with.
    /// </summary>
    class ACRequest
    {
        #region Variables
        public string MetricName { get; private set; }
        public eStatistics Statistic { get; private set; }
        #endregion
        #region Constructors

        public ACRequest(string metricName, eStatistics statistic)
        {
            MetricName = metricName;
            Statistic = statistic;
        }
        #endregion
    }
}
