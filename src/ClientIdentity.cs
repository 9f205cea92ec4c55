using UnityEngine;

namespace GrandLine
{
    /// Who this client is: the player's name and a local secret.
    ///
    /// The secret is the character's handle — the server uses it as the save key, so it
    /// must stay between reconnects (it's in Unity's PlayerPrefs store) and stay *secret*:
    /// anyone holding it can pick the character up. It never travels anywhere but the
    /// connection payload.
    public static class ClientIdentity
    {
        // Read straight from Unity's PlayerPrefs store under the `gl.` prefix.
        public static string Name
        {
            // An unset name reads back as an empty string, never null; setting null also stores an
            // empty string.
            get => PlayerPrefs.GetString("gl.name", "");
            set { PlayerPrefs.SetString("gl.name", value ?? ""); PlayerPrefs.Save(); }
        }

        public static string Secret
        {
            get
            {
                // The first read on a fresh install mints the secret and saves it at once, so
                // every later read and reconnect sees the same value.
                string secret = PlayerPrefs.GetString("gl.secret", "");
                if (string.IsNullOrEmpty(secret))
                {
                    secret = System.Guid.NewGuid().ToString("N");     // no dashes — it rides in a string
                    PlayerPrefs.SetString("gl.secret", secret);
                    PlayerPrefs.Save();
                }

                // A `-secret` launch arg overrides PlayerPrefs — two accounts on the same
                // Windows user on the same box can each pick their own secret this way.
                return GameArgs.Get("-secret", null) ?? secret;
            }
        }
    }
}
