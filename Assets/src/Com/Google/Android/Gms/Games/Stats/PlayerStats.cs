/*
 * Player statistics from the Android Games API: session counts and lengths, purchases, days since
 * last play, and churn and spend estimates.
 */
namespace Com.Google.Android.Gms.Games.Stats {
  public interface PlayerStats {
    float getAverageSessionLength();
    float getChurnProbability();
    int getDaysSinceLastPlayed();
    int getNumberOfPurchases();
    int getNumberOfSessions();
    float getSessionPercentile();
    float getSpendPercentile();
    float getSpendProbability();
    float getHighSpenderProbability();
    float getTotalSpendNext28Days();
  }
}
