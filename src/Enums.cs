/// <summary>
/// Round state derived from the server's crash updates.
/// </summary>
public enum GameState { WaitingForSession, RunningSession, EndedSession }

public enum PlayerState { idle, ready, ready_Freebet, freebet, win, lose }

public enum PlayerNetworkStatus { Idle, PlacingBet, CashingOut }

/// <summary>
/// Indexes AudioManager's clip library and volumes, in this order.
/// </summary>
public enum SoundClips
{
    AirplaneStart, AirplaneLoop, WindNoise, Beep, Whoosh, Cash, FreeBetPlayerFill, Thrusters, MoneyCount,
    LighteningSnap, FreeBetAnim, LighteningZap, JackpotWin, LastManStanding, FreebetEntry, FreebetExit, GlassShatter
}

public enum ScrollListAxis { Horizontal, Vertical }

/// <summary>
/// Called by the HelperFunctions fades every frame with the current value.
/// </summary>
public delegate void FadeTemplate(float t);
