// Stand-in for the Google Play Games platform object; the game only reaches its saved-games client.
using GooglePlayGames.BasicApi.SavedGame;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform s_Instance;

        private readonly ISavedGameClient m_SavedGameClient = new StandInCloud();

        private PlayGamesPlatform()
        {
        }

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new PlayGamesPlatform();
                }
                return s_Instance;
            }
        }

        public ISavedGameClient SavedGame
        {
            get { return m_SavedGameClient; }
        }
    }
}
