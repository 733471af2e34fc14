namespace lanreTor
{
    /// <summary>
    /// Topic codes understood by TopicsProvider.Get.
    /// </summary>
    public static class CTopics
    {
        public const int TOPIC_DEBITOR = 1;
        public const int TOPIC_CREDITOR = 2;
        public const int TOPIC_CUSTOMER = 3;
    }
}
