/*
 * Result of a player-stats load that also hands back the PlayerStats.
 */
using Com.Google.Android.Gms.Common.Api;
namespace Com.Google.Android.Gms.Games.Stats {
  public interface Stats_LoadPlayerStatsResult: Result{
    PlayerStats getPlayerStats();
  }
}
