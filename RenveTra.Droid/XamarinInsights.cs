/*
 * Holds one constant API key string for Xamarin Insights.
 */
using Xamarin;

namespace RenveTra.Droid
{
    class XamarinInsights
    {

        public const string ApiKey = "YOUR_INSIGHTS_API_KEY";

    }
}
