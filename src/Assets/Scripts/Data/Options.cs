/*
 * Serializable user preferences with their defaults: the four volume levels at 0.5, confirmations
 * and notifications on, animation scale 1.0, and locale en_US with language autodetection on. The
 * nested SetupOptions and NetworkGameOptions are created with their own defaults, so neither is
 * null on a freshly constructed instance.
 */
using System;
using MIMELIO.UI.Board;
using MIMELIO.Utility;

namespace MIMELIO.Data {
[System.Serializable]
public class Options {
  public bool FirstPlay = true;
  public bool SoundOn = true;
  public float MasterVolume = 0.5f;
  public float MusicVolume = 0.5f;
  public float AmbienceVolume = 0.5f;
  public float EffectVolume = 0.5f;
  public bool EnableMusic = true;
  public bool ShuffleAmbientAudio = false;
  public bool EnableAmbientAudio = true;
  public bool EnableEffects = true;
  public bool ShowFeatureCardsOnTable = true;
  public bool ConfirmDiscard = true;
  public bool ConfirmStunt = true;
  public bool AlwaysUseDetailedCards = false;
  public float AnimationScale = 1.0f;
  public bool AutodetectLanguage = true;
  public String Locale = "en_US";
  public SetupOptions SetupOptions = new SetupOptions();
  public NetworkGameOptions NetworkGameOptions = new NetworkGameOptions();
  public bool ShowPlanningInstructions = true;
  public bool ShowActionNotification = true;
  public bool ConfirmActionNotifications = true;
}
}
