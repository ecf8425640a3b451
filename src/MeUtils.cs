/*
 * Shared static helpers and constants: tag names, two layer-mask bits, a reference screen size,
 * PlayerPrefs key names, and number, geometry, material, analytics and number-formatting
 * utilities. Every member is static, so callers use the class directly. The only mutable state is
 * the public device type and the analytics heartbeat countdown. Both AnalyticsLog overloads and
 * AnalyticsLogHeartBeat share that countdown: each logged event pushes the heartbeat back, and a
 * heartbeat goes out only after a full quiet interval. FormatLongNumberString and SoftenBigDoubles
 * take doubles so that very large values can be grouped, shortened or rounded for display.
 */
using UnityEngine;
using System.Collections;

//===================================================================================
//===================================================================================
public class MeUtils : MonoBehaviour
{
    public enum DeviceType
    {
        UNKNOWN,        
        IPHONE_OLD,     // == 3GS or earlier 
        IPHONE_NEW,     // Any iphone4 and newer    
        IPAD1_OR_BETTER,// == iPad, iPad 2, iPad mini    
        IPAD3,          // == iPad with retina
    }
    /// <summary>
    /// Holds UNKNOWN, the first enum member, until something assigns it.
    /// </summary>
    public static DeviceType currentDeviceType;


    /// <summary>
    /// Tag strings are compared as exact text, so each must match a tag defined in the project
    /// character for character.
    /// </summary>
    public static readonly string TAG_ROCKET = "MemeRocket";
    public static readonly string TAG_ENEMY = "MemeEnemy";
    public static readonly string TAG_WALL = "MemeWall";
    public static readonly string TAG_PICKUP = "MemePickup";
    public static readonly string TAG_BULLET = "MemeBullet";
    public static readonly string TAG_EDGEBOUNDARY = "MemeEdgeBoundary";
    public static readonly string TAG_MINIGAME = "TapMinigame";
    public static readonly string TAG_GIGILINK = "TapGardavioLink";
    public static readonly string TAG_TOKEN = "TapToken";
    public static readonly string TAG_XMAS_BALL = "TagXmasBall";
    public static readonly string TAG_PLAYER = "MemePlayer";
    public static readonly string TAG_CIRCLE = "MemeCircles";

    /// <summary>
    /// Single-bit masks for layers 13 and 15, in the form layer-mask parameters expect; combine
    /// them with | to test both layers at once.
    /// </summary>
    public static readonly int MASK_HAPPY = 1 << 13;
    public static readonly int MASK_PICKUPS = 1 << 15;

    public static readonly float BASE_SCREEN_WIDTH = 1024.0f;
    public static readonly float BASE_SCREEN_HEIGHT = 768.0f;
    /// <summary>
    /// The length of one frame at 60 frames per second, about 0.0167.
    /// </summary>
    public static readonly float ONE_FRAME = 1.0f / 60.0f;
    public static readonly float TWOPI = 2.0f * Mathf.PI;

    public static readonly float ENDCLIPBUFFER = 0.3f;

    public static string RESOURCE_SAVE_FOLDER = "/lby_ep2_v2";

    public static string AUDIO_VIEW_FILE_PREFIX = "zAudioView_";
    public static string PARTICLE_FILE_PREFIX = "pParticle_";

    /// <summary>
    /// PlayerPrefs key names. Changing any string leaves values already saved under the old key
    /// unread, so players would lose that stored progress.
    /// </summary>
    public static readonly string PLAYER_PREF_ZONE_CURRENT_NUMBER = "ZoneNum";
    public static readonly string PLAYER_PREF_KARMA_CURRENT_BONUS = "KarmaBonus";
    public static readonly string PLAYER_PREF_KARMA_NUMRESETS = "KarmaNumResets";
    public static readonly string PLAYER_PREF_UI_BACKGROUND_COLOR_INDEX = "UIBackgroundColIndex";

    public static readonly string PLAYER_PREF_SCORE_CURRENT = "ScoreCur";

    public static readonly string PLAYER_PREF_BLISS_IS_ACTIVE = "BlissIsActive";
    public static readonly string PLAYER_PREF_BLISS_COUNTER = "BlissRemainingCounter";

    public static readonly string PLAYER_PREF_WINGAME_IS_ACTIVE = "WinGameIsActive";
    public static readonly string PLAYER_PREF_WINGAME_FINISHED = "WinGameIsFinished";
    public static readonly string PLAYER_PREF_WINGAME_NUMTIMES = "WinGameNumTimes";
    public static readonly string PLAYER_PREF_WINGAME_COUNTDOWN = "WinGameCountdown";

    public static readonly string PLAYER_PREF_MINI_IS_ACTIVE = "MiniIsActive";
    public static readonly string PLAYER_PREF_MINI_COUNTER = "MiniCounter";

    public static readonly string PLAYER_PREF_20S_TAP_PERCENT_GROWTH = "TapGrowth20s";
    public static readonly string PLAYER_PREF_25S_TAP_PERCENT_GROWTH = "TapGrowth25s";
    public static readonly string PLAYER_PREF_30S_TAP_PERCENT_GROWTH = "TapGrowth30s";
    public static readonly string PLAYER_PREF_40S_TAP_PERCENT_GROWTH = "TapGrowth40s";
    public static readonly string PLAYER_PREF_50S_TAP_PERCENT_GROWTH = "TapGrowth50s";

    public static readonly string PLAYER_PREF_20S_AUTO_SERVER_MULT = "AutoServerMult20s";
    public static readonly string PLAYER_PREF_30S_AUTO_SERVER_MULT = "AutoServerMult30s";
    public static readonly string PLAYER_PREF_40S_AUTO_SERVER_MULT = "AutoServerMult40s";
    public static readonly string PLAYER_PREF_50S_AUTO_SERVER_MULT = "AutoServerMult50s";

    public static readonly string PLAYER_PREF_ADS_BASE_TIME = "AdsBaseTime";
    public static readonly string PLAYER_PREF_PERCENT_NATIVE = "AdsPercentNative";
    public static readonly string PLAYER_PREF_PERCENT_HEYZAP = "AdsPercentHeyzap";
    public static readonly string PLAYER_PREF_PERCENT_CHARTBOOST = "AdsPercentChartboost";
    

    public static readonly string PLAYER_PREF_NUM_GAMES_PLAYED = "NumBallGamesPlayed";

    public static readonly string PLAYER_PREF_NUMBLISS_UNTIL_NEXT_MINI = "NumBlissUntilNextMini";
    public static readonly string PLAYER_PREF_NUMBLISS_LAST_INDEX = "NumBlissLastIndex";
    public static readonly string PLAYER_PREF_NUMTAPS_UNTIL_NEXT_TOKEN = "NumTapsUntilNextToken";
    public static readonly string PLAYER_PREF_NUMTAPSUNTILTOKEN_LAST_INDEX = "NumTapsToTokenLastIndex";

    public static readonly string PLAYER_PREF_HAPPYJUICE_IS_ACTIVE = "HappyJuiceIsActive";
    public static readonly string PLAYER_PREF_HAPPYJUICE_COUNTER = "HappyJuiceCounter";
    public static readonly string PLAYER_PREF_HAPPYJUICE_FIRST_OBTAINED = "HappyJuiceFirstObtained";

    public static readonly string PLAYER_PREF_TOTAL_TAPS = "CumTaps";
    public static readonly string PLAYER_PREF_TAPS_WHEN_LEVELED = "NumTapsWhenLeveled";
    public static readonly string PLAYER_PREF_NUM_TAPS_FOR_LAST_LEVEL = "NumTapsForLastLevel";
    public static readonly string PLAYER_PREF_TOTAL_TAPSCORE = "CumTapScore";
    public static readonly string PLAYER_PREF_TOTAL_AUTOSCORE = "CumAutoScore";
    public static readonly string PLAYER_PREF_TOTAL_MINIGAMESCORE = "CumMinigameScore";
    public static readonly string PLAYER_PREF_NUMBOOSTS = "NumBoostsAvailable";
    public static readonly string PLAYER_PREF_NUMTOKENS = "NumTokensAvailable";


    public static readonly string PLAYER_PREF_UPGRADES_NUMUPGRADED = "UpgCnt_";
    public static readonly string PLAYER_PREF_UPGRADES_ISNEW = "UpgNew_";
    public static readonly string PLAYER_PREF_UPGRADES_ONCEBEFORE = "UpgBefore_";
    public static readonly string PLAYER_PREF_ADCOUNTDOWN = "AdCountdown";
    public static readonly string PLAYER_PREF_AD_MADE_PURCHASE_BEFORE = "AdMadePurchase";

    public static readonly string PLAYER_PREF_PART1_DONE = "Part1_Done";
    public static readonly string PLAYER_PREF_PART2_DONE = "Part2_Done";
    public static readonly string PLAYER_PREF_PART3_DONE = "Part3_Done";
    public static readonly string PLAYER_PREF_PART4_DONE = "Part4_Done";
    public static readonly string PLAYER_PREF_CREDITS_DONE = "Credits_Done";
    public static readonly string PLAYER_PREF_BONUS1_DONE = "Bonus1_Done";
    public static readonly string PLAYER_PREF_BONUS2_DONE = "Bonus2_Done";
    public static readonly string PLAYER_PREF_BONUS3_DONE = "Bonus3_Done";
    public static readonly string PLAYER_PREF_BONUS4_DONE = "Bonus4_Done";
    public static readonly string PLAYER_PREF_BONUS5_DONE = "Bonus5_Done";
    public static readonly string PLAYER_PREF_BONUS6_DONE = "Bonus6_Done";
    public static readonly string PLAYER_PREF_BONUS7_DONE = "Bonus7_Done";

    public static readonly string PLAYER_PREF_YAY_PURCHASEDBONUS = "Yay_PurchasedBonus";
    public static readonly string PLAYER_PREF_YAY_REVIEW = "Yay_Review";
    public static readonly string PLAYER_PREF_YAY_MORE = "Yay_More";

    public static readonly string PLAYER_PREF_FIRSTTIME_STARTEDAPP_DONE = "FirstTime_StartedApp_Done";
    public static readonly string PLAYER_PREF_FIRSTTIME_PART1_DONE = "FirstTime_Part1_Done";
    public static readonly string PLAYER_PREF_FIRSTTIME_PART2_DONE = "FirstTime_Part2_Done";
    public static readonly string PLAYER_PREF_FIRSTTIME_PART3_DONE = "FirstTime_Part3_Done";
    public static readonly string PLAYER_PREF_FIRSTTIME_PART4_DONE = "FirstTime_Part4_Done";
    public static readonly string PLAYER_PREF_FIRSTTIME_BONUS1_DONE = "FirstTime_Bonus1_Done";
    public static readonly string PLAYER_PREF_FIRSTTIME_BONUS2_DONE = "FirstTime_Bonus2_Done";
    public static readonly string PLAYER_PREF_FIRSTTIME_BONUS3_DONE = "FirstTime_Bonus3_Done";
    public static readonly string PLAYER_PREF_FIRSTTIME_BONUS4_DONE = "FirstTime_Bonus4_Done";
    public static readonly string PLAYER_PREF_FIRSTTIME_BONUS5_DONE = "FirstTime_Bonus5_Done";
    public static readonly string PLAYER_PREF_FIRSTTIME_BONUS6_DONE = "FirstTime_Bonus6_Done";
    public static readonly string PLAYER_PREF_FIRSTTIME_BONUS7_DONE = "FirstTime_Bonus7_Done";


    public static readonly string PLAYER_PREF_LAST_VERSION_RUN = "LastVersionExecuted";
    public static readonly string PLAYER_PREF_IAPNOTICE_DONE = "IAP_Notice_Done";

    public static readonly string PLAYER_PREF_MEDITATION_PREFIX = "Meditation";

    public static readonly string PLAYER_PREF_VOICE_VOLUME_SUFFIX = "VoiceVolume";
    public static readonly string PLAYER_PREF_MUSIC_VOLUME_SUFFIX = "MusicVolume";
    public static readonly string PLAYER_PREF_USER_VISUAL_CHOICE_SUFFIX = "UserVisual";
    public static readonly string PLAYER_PREF_USER_MUSIC_CHOICE_SUFFIX = "UserMusic";

    public static readonly string EMAIL_FEEDBACK = "meditations_feedback";
    public static readonly string EMAIL_SERVER = "talrivio.com";

    /// <summary>
    /// The countdown is shared by AnalyticsLogHeartBeat and AnalyticsLog. It starts at the full
    /// interval, so the first heartbeat waits 100 units of accumulated deltaTime.
    /// </summary>
    public static float analyticsHeartBeatCountdown = 100.0f;
    public static float analyticsHeartBeatMaxTime = 100.0f;

    //============================================================================
    public static string StringOfNum(float number, int places)
    {
        // Rounds at the requested place first, then formats with exactly that many decimals. For
        // 3.14159 with places 2: Round(314.159) = 314, 314 / 100 = 3.14, giving "3.14". For 1.5
        // with places 2 the result is "1.50".
        if (places == 1)    return (Mathf.Round(number * 10) / 10).ToString("f1");
        if (places == 2)    return (Mathf.Round(number * 100) / 100).ToString("f2");
        if (places == 3)    return (Mathf.Round(number * 1000) / 1000).ToString("f3");
        if (places == 4)    return (Mathf.Round(number * 10000) / 10000).ToString("f4");

        // Any places value outside 1 to 4, including 0 or a negative number, falls back to default
        // float formatting with no rounding.
        return number.ToString();
    }

    //============================================================================
    public static float BlendTowards(float current, float target, float deltaTime, float acceleration)
    {
        // Moves current toward target by acceleration × deltaTime per call and never passes it.
        // The result is returned, not stored, so the caller must pass it back in as current on the
        // next call.
        float returnVal = current;

        if (returnVal != target)
        {
            // The direction is taken before the step and again after it. A sign change means the
            // step went past the target, so target is returned instead. Example: current 0.8,
            // target 1, deltaTime 0.1, acceleration 5 steps to 1.3; the sign flips from 1 to -1,
            // so 1 is returned.
            float direction = Mathf.Sign(target - current);
            current += acceleration * deltaTime * direction;
            // Mathf.Sign returns 1 for zero, so landing exactly on the target keeps the sign and
            // returns current, which then equals target.
            float newDirection = Mathf.Sign(target - current);

            returnVal = (direction != newDirection) ? target : current;
        }

        return returnVal;
    }

    //============================================================================
    public static void CalcPointOnCircle(ref Vector2 inOutPoint, float angleInRadians, float circleRadius)
    {
        // Computes a point on a circle centred at the origin and overwrites only x and y of the
        // passed vector. Angle 0 gives (r, 0). PI/2 gives roughly (0, r), since Cos(PI/2) is not
        // exactly zero in floating point.
        inOutPoint.x = circleRadius * Mathf.Cos(angleInRadians);
        inOutPoint.y = circleRadius * Mathf.Sin(angleInRadians);
    }

    //============================================================================
    public static float DotProduct(Vector3 vector1, Vector3 vector2)
    {
        // The sum of component products. For example, (1,2,3)·(4,5,6) = 4 + 10 + 18 = 32.
        float val = (vector1.x * vector2.x) + (vector1.y * vector2.y) + (vector1.z * vector2.z);
        return val;
    }

    //============================================================================
    public static Material CheckShaderAndCreateMaterial(Shader s, Material m2Create, string objName)
    {
        // Returns the existing material untouched when it already uses shader s, so repeated calls
        // with the same shader keep reusing one material.
        if (m2Create && (m2Create.shader == s))
            return m2Create;

        // A missing shader only logs and returns null. An unsupported shader logs an error and
        // returns null. Callers must handle null in both cases.
        if (!s)
        {
            Debug.Log("Missing shader in " + objName);
            return null;
        }

        if (s.isSupported == false)
        {
            Debug.LogError("The shader " + s + " on effect " + objName + " is not supported on this platform!");
            return null;
        }

        // The argument is a copy of the caller's reference, so the new material reaches the caller
        // only through the return value. HideAndDontSave keeps it out of the hierarchy and saved
        // scenes, and Resources.UnloadUnusedAssets does not unload it, so whoever holds it must
        // destroy it.
        m2Create = new Material(s);
        m2Create.hideFlags = HideFlags.HideAndDontSave;
        if (m2Create)
            return m2Create;

        return null;
    }

    //============================================================================
    public static void AnalyticsLogHeartBeat(float deltaTime)
    {
        // Expects the time elapsed since its previous call. Once the countdown drops below zero,
        // one "zHeartbeat" event with value 1 is sent and the countdown refills to
        // analyticsHeartBeatMaxTime.
        analyticsHeartBeatCountdown -= deltaTime;
        if (analyticsHeartBeatCountdown < 0)
        {
            GA.API.Design.NewEvent("zHeartbeat", 1.0f);
            analyticsHeartBeatCountdown = analyticsHeartBeatMaxTime;
        }
    }

    //============================================================================
    public static void AnalyticsLog(string eventName)
    {
        // Logs the event with a value of 0 through the two-argument overload.
        AnalyticsLog(eventName, 0);
    }

    //============================================================================
    public static void AnalyticsLog(string eventName, float eventValue)
    {
        // Each event name gets a prefix chosen by substring match on SystemInfo.deviceModel.
        // Models containing either of the two checked words get one prefix; every other model gets
        // "Android:".
        if (SystemInfo.deviceModel.Contains("Kindle") || SystemInfo.deviceModel.Contains("Amazon"))
            GA.API.Design.NewEvent("Amazon:" + eventName, eventValue);
        else
            GA.API.Design.NewEvent("Android:" + eventName, eventValue);

        // Any logged event counts as activity, so the heartbeat countdown restarts. A heartbeat is
        // therefore sent only after a full interval with no other events.
        analyticsHeartBeatCountdown = analyticsHeartBeatMaxTime;
    }

    //============================================================================
    public static T[] FindFirstChildComponents<T>(GameObject theObject) where T : MonoBehaviour
    {
        // GetComponentsInChildren searches theObject itself and all its descendants, skipping
        // inactive ones by default. The loop keeps only components whose GameObject's parent is
        // theObject. This drops both theObject's own components and anything deeper than one
        // level.
        T[] all = theObject.GetComponentsInChildren<T>();
        ArrayList children = new ArrayList();
        for (int i = 0; i < all.Length; i++)
        {
            if (theObject.transform.gameObject.transform == (all[i].gameObject.transform.parent))
                children.Add(all[i]);
        }

        // ArrayList.ToArray with an element type builds an array of that type, so the cast
        // succeeds. When nothing matches, the result is an empty array, not null.
        return children.ToArray(typeof(T)) as T[];
    }

    //============================================================================
    public static Rect GetUVsOfSprite(Sprite sprite)
    {
        // Divides the sprite's pixel rect by its texture's size to get 0-to-1 coordinates. For
        // example, rect (256, 0, 128, 64) on a 512 × 256 texture gives (0.5, 0, 0.25, 0.25).
        Rect newRect = sprite.rect;
        newRect.x /= sprite.texture.width;
        newRect.width /= sprite.texture.width;
        newRect.y /= sprite.texture.height;
        newRect.height /= sprite.texture.height;

        return newRect;
    }

    //============================================================================
    public static string FormatLongNumberString(double value, bool showDecimalSometimes = false, bool limitMaxDigits = true)
    {
        // The (int) casts overflow for values of about 2.1e27 and above, since quintillion must fit
        // in an int.
        int quintillion = (int)((value / 1000000000000000000)); // Quintillions
        // Each int is one three-digit group, found by dividing by a power of 1000 and keeping the
        // remainder mod 1000; the casts drop fractions. For 1,234,567,890: billion = 1, million =
        // 234, thousand = 567, ones = 890.
        int quadrillion = (int)((value / 1000000000000000) % 1000); // Quadrillions
        int trillion = (int)((value / 1000000000000) % 1000); // Trillions
        int billion = (int)((value / 1000000000) % 1000); // Billions
        int million = (int)((value / 1000000) % 1000);
        int thousand = (int)((value / 1000) % 1000);
        int ones = (int)(value % 1000);

        // Each group is zero-padded to three characters for use after a comma, so 5 becomes "005"
        // and 45 becomes "045". The leading group is always printed unpadded.
        string sOnes      = ((ones >= 100) ? "" : (ones >= 10) ? "0" : "00") + ones;
        string sThousands = ((thousand >= 100) ? "" : (thousand >= 10) ? "0" : "00") + thousand;
        string sMillions  = ((million >= 100) ? "" : (million >= 10) ? "0" : "00") + million;
        string sBillions  = ((billion >= 100) ? "" : (billion >= 10) ? "0" : "00") + billion;
        string sTrillions = ((trillion >= 100) ? "" : (trillion >= 10) ? "0" : "00") + trillion;
        string sQuadrn    = ((quadrillion >= 100) ? "" : (quadrillion >= 10) ? "0" : "00") + quadrillion;

        // The default for values under 1000 is the whole number with no padding. For example, 42.7
        // gives "42" unless the decimal branch below adds a tenth.
        string sVal = string.Empty + ones;

        // Each branch is reached once the leading group has more than three digits in total. For
        // example, quadrillion > 99 means at least 1e17.
        if (quintillion > 0 || quadrillion > 99)
        {
            // Without limitMaxDigits every group is printed. With it, only the highest groups are
            // kept and the letter names the lowest kept group. So 123,456,789,000,000,000 becomes
            // "123,456T", meaning 123,456 trillion.
            if (!limitMaxDigits)
                sVal = (quintillion == 0 ? string.Empty + quadrillion : quintillion + "," + sQuadrn) + ","  + sTrillions + "," + sBillions + "," + sMillions + "," + sThousands + "," + sOnes;
            else
            {
                if (quintillion == 0)
                    sVal = string.Empty + sQuadrn + "," + sTrillions + "T";
                else
                    sVal = string.Empty + quintillion + "," + sQuadrn + ","  + sTrillions + "T";
            }
        }
        else if(quadrillion > 0 || trillion > 99)
        {
            // The same pattern one group lower, ending at billions. For example,
            // 123,456,789,012,345 with limitMaxDigits gives trillion 123 and billion 456, so
            // "123,456B".
            if (!limitMaxDigits)
                sVal = (quadrillion == 0 ? string.Empty + trillion : quadrillion + "," + sTrillions) + "," + sBillions + "," + sMillions + "," + sThousands + "," + sOnes;
            else
            {
                if (quadrillion == 0)
                    sVal = string.Empty + sTrillions + "," + sBillions + "B";
                else
                    sVal = string.Empty + quadrillion + "," + sTrillions + "," + sBillions + "B";
            }
        }
        else if(trillion > 0 || billion > 99)
        {
            // For example, 1,234,567,890,123 gives trillion 1, billion 234 and million 567, so
            // "1,234,567M" with limitMaxDigits.
            if (!limitMaxDigits)
                sVal = (trillion == 0 ? string.Empty + billion : trillion + "," + sBillions) + "," + sMillions + "," + sThousands + "," + sOnes;
            else
            {
                if (trillion == 0)
                    sVal = string.Empty + sBillions + "," + sMillions + "M";
                else
                    sVal = string.Empty + trillion + "," + sBillions + "," + sMillions + "M";
            }
        }
        else if(billion > 0 || million > 99)
        {
            // From 100,000,000 up, limitMaxDigits drops the last group. 123,456,789 gives
            // "123,456K" and 1,234,567,890 gives "1,234,567K"; without the limit, the latter gives
            // "1,234,567,890".
            if (!limitMaxDigits)
                sVal = (billion == 0 ? string.Empty + million : billion + "," + sMillions) + "," + sThousands + "," + sOnes;
            else
            {
                if (billion == 0)
                    sVal = string.Empty + sMillions + "," + sThousands + "K";
                else
                    sVal = string.Empty + billion + "," + sMillions + "," + sThousands + "K";
            }

        }
        else if (million > 0)
        {
            // From 1,000,000 to 99,999,999 every group is shown regardless of limitMaxDigits. For
            // example, 12,345,678 gives "12,345,678".
            sVal = string.Empty + million + "," + sThousands + "," + sOnes;
        }
        else if (thousand > 0)
        {
            // Values from 1,000 to 999,999 print as thousand,ones. The padded ones group keeps
            // 4,005 as "4,005".
            sVal = string.Empty + thousand + "," + sOnes;
        }
        else if (ones < 100 && showDecimalSometimes)
        {
            // Only values under 100 get a single decimal digit, and only when showDecimalSometimes
            // is true. For example, 12.34 becomes "12.3". The tenth is truncated, not rounded; the
            // small bias keeps float error from turning 2.3 into "2.2".
            int tenths = (int)((value - ones) * 10 + 0.0001);
            // A zero tenth adds nothing, so 12.04 prints as "12".
            if (tenths > 0 && tenths < 10)
                sVal += ("." + tenths);
        }


        return sVal;
    }

    //============================================================================
    public static double SoftenBigDoubles(double inVal, int targetDigitsToSoften = 2)
    {
        // Finds the power of ten of the leading digit; for 123456, floor(5.09) = 5. inVal should
        // be positive, since Log10 of zero or a negative number is not a finite value
        // Convert.ToInt32 can take.
        int curDigit = System.Convert.ToInt32(System.Math.Floor(System.Math.Log10(inVal)));
        if (curDigit > targetDigitsToSoften)
        {
            // Keeps targetDigitsToSoften + 1 leading digits and zeroes the rest by truncating. For
            // 123456 with the default 2: digitPow = 10^3 = 1000, the nudge makes 123457, 123457 /
            // 1000 = 123.457 truncates to 123, and the result is 123000.
            double digitPow = System.Math.Pow(10, curDigit - targetDigitsToSoften);
            // The nudge is a thousandth of one step. It stops a value lying a hair below a step
            // boundary, through floating-point error, from being truncated down a whole step.
            inVal += digitPow / 1000;

            double returnVal = ((long)(inVal / digitPow)) * digitPow;
            return returnVal;
        }
        else
        {
            // At the default setting, values below 1000 come back unchanged.
            return inVal;
        }
    }

}
