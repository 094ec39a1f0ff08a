/*
 * Supplies the current game time, using the configuration manager's clock when its instance exists
 * and TimeUtil.BestGuessCurrentDateTime otherwise.
 */
using System;

namespace Rebar.Util {
    public class GameTime {
        public static DateTime Now {
            get {
                if (GameplayConfigurationConstantsManager.Instance != null) {
                    return GameplayConfigurationConstantsManager.Instance.Now;
                } else {
                    return TimeUtil.BestGuessCurrentDateTime;
                }
            }
        }
    }
}
