/*
 * Keeps three active missions, each a target count for one goal that gameplay advances through
 * ProgressMissions; when every slot is complete the shared multiplier rises, or a free prize is
 * flagged at the cap, and all slots are re-rolled. Awake restores the multiplier, the completion
 * count and each slot from PlayerPrefs JSON, rolling a new mission wherever a saved one is absent
 * or fails to load, and SaveMissions writes them back on pause and quit. RandomMission draws a
 * goal from a weighted constraint table, then a scope and an amount within that row's range.
 * SetupRun should run at the start of each run so modifiers are recorded and unfinished per-run
 * progress is cleared.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Facebook.MiniJSON;

/// <summary>
/// Order matters: Stringify picks "Hit" with goal &lt;= COINS_COLLECT, and Marshal saves the
/// integer value, so inserting or reordering members changes both the text and the meaning of saved
/// missions.
/// </summary>
public enum MissionGoal
{
    FENCE, HAY, APPLETREE, WAGON, SIGN, TRAIN, CORN,
    ALLIGATOR, CHICKEN, COW, CROW, DOG, FISH, FROG, PIG, RABBIT, SHEEP,
    COINS_COLLECT, KEYS_COLLECT, DAYS, RUNS, DRIVE, JUMP,
    ROCKET, MAGNET, SHIELD, NONE
}

/// <summary>
/// One row of the table RandomMission draws from; the min and max amounts are both reachable,
/// because RandomMission passes max + 1 to the exclusive integer Random.Range.
/// </summary>
public class MissionConstraint
{
    public MissionConstraint(MissionGoal goal, bool globalScopeOnly, bool canHaveModifiers, int minGlobalGoal, int maxGlobalGoal, int minRunGoal, int maxRunGoal, int weight)
    {
        this.goal = goal;
        this.globalScopeOnly = globalScopeOnly;
        this.canHaveModifiers = canHaveModifiers;
        this.minGlobalGoal = minGlobalGoal;
        this.maxGlobalGoal = maxGlobalGoal;
        this.minRunGoal = minRunGoal;
        this.maxRunGoal = maxRunGoal;
        this.weight = weight;
    }

    public MissionGoal goal;
    public bool globalScopeOnly;
    public bool canHaveModifiers;
    public int minGlobalGoal;
    public int maxGlobalGoal;
    public int minRunGoal;
    public int maxRunGoal;
    public int weight;
}

/// <summary>
/// RUN progress is cleared by Mission.Reset at each SetupRun unless already complete; GLOBAL
/// progress carries across runs.
/// </summary>
public enum MissionScope { GLOBAL, RUN };
/// <summary>
/// Stringify relies on this order: BUBBA, COWGIRL, HILLBILLY and TRUCK (below VW) read "with the
/// ...", while VW and later read "as ...".
/// </summary>
public enum MissionModifier { NONE, BUBBA, COWGIRL, HILLBILLY, TRUCK, VW, BUGGY, TRACTOR }

public class MissionsManager : MonoBehaviour
{
    public class Mission
    {
        /// <summary>
        /// Stamps the manager's current version so Marshal writes it and UnMarshal can reject
        /// missions saved under another version.
        /// </summary>
        public Mission(MissionGoal goal, MissionScope scope, MissionModifier modifier, int goalAmount, int goalProgress = 0)
        {
            this.goal = goal;
            this.scope = scope;
            this.modifier = modifier;
            this.goalAmount = goalAmount;
            this.goalProgress = goalProgress;
            missionsVersion = version;
        }

        /// <summary>
        /// Completed run missions keep their progress, so they stay complete until the whole set is
        /// re-rolled.
        /// </summary>
        public void Reset()
        {
            if (scope == MissionScope.RUN && !IsCompleted())
                goalProgress = 0;
        }

        /// <summary>
        /// Progress is capped at goalAmount: with goalAmount 5 and progress 4, Progress(3) leaves
        /// 5. Nothing limits it from below, so a negative amount lowers progress.
        /// </summary>
        public void Progress(int amount)
        {
            goalProgress += amount;
            if (goalProgress >= goalAmount)
                goalProgress = goalAmount;
        }

        public bool IsCompleted()
        {
            return goalProgress >= goalAmount;
        }

        /// <summary>
        /// Every field, enums included, is stored as an int in one flat JSON object keyed by field
        /// name, which UnMarshal reads back key for key.
        /// </summary>
        public string Marshal()
        {
            var jsonDictionary = new Dictionary<string, int>()
            {
                {"goal", (int)goal},
                {"scope", (int)scope},
                {"modifier", (int)modifier},
                {"goalAmount", goalAmount},
                {"goalProgress", goalProgress},
                {"missionsVersion", missionsVersion}
            };

            return Json.Serialize(jsonDictionary);
        }

        public static Mission UnMarshal(string jsonStr)
        {
            // The cast yields null when the text is not a JSON object, which the next check turns
            // into a null result.
            var jsonDictionary = Json.Deserialize(jsonStr) as Dictionary<string, object>;
            
            // Any missing key returns null; Awake then rolls a fresh mission for that slot instead
            // of failing.
            if (jsonDictionary == null || !jsonDictionary.ContainsKey("goal") || !jsonDictionary.ContainsKey("scope")
                || !jsonDictionary.ContainsKey("modifier") || !jsonDictionary.ContainsKey("goalAmount") || !jsonDictionary.ContainsKey("goalProgress")
                || !jsonDictionary.ContainsKey("missionsVersion"))
                return null;

            // Convert.ToInt32 is used because the parsed values arrive as boxed objects rather
            // than ints.
            var version = Convert.ToInt32(jsonDictionary["missionsVersion"]);
            // A version mismatch discards the saved mission, so changing the manager's version
            // resets every slot on the next load.
            if (version != MissionsManager.version)
                return null;

            return new Mission((MissionGoal)Convert.ToInt32(jsonDictionary["goal"]), (MissionScope)Convert.ToInt32(jsonDictionary["scope"]),
                (MissionModifier)Convert.ToInt32(jsonDictionary["modifier"]), Convert.ToInt32(jsonDictionary["goalAmount"]), Convert.ToInt32(jsonDictionary["goalProgress"]));
        }

        /// <summary>
        /// Builds verb, amount, noun, then optional scope and modifier phrases, each ending in a
        /// space. With current true it shows what remains: a RUN COW mission with goalAmount 6 and
        /// progress 2 gives "Hit 4 Cows in a single run ".
        /// </summary>
        public string Stringify(bool current = true)
        {
            string mstr = string.Empty;
            // By enum order every goal up to and including COINS_COLLECT gets "Hit"; KEYS_COLLECT,
            // ROCKET, MAGNET, SHIELD and NONE fall through to "Pick up".
            if(goal <= MissionGoal.COINS_COLLECT)
                mstr += "Hit ";
            else if(goal == MissionGoal.DAYS)
                mstr += "Play for ";
            else if(goal == MissionGoal.RUNS)
                mstr += "Play ";
            else if(goal == MissionGoal.DRIVE)
                mstr += "Drive ";
            else if(goal == MissionGoal.JUMP)
                mstr += "Jump ";
            else
                mstr += "Pick up ";

            int amount = goalAmount;
            // A completed mission shows 0 remaining, and since only exactly 1 takes the singular,
            // 0 uses the plural noun.
            if(current)
                amount = goalAmount - goalProgress;
            mstr += amount.ToString() + " ";

            switch(goal)
            {
                case MissionGoal.FENCE:
                    mstr += amount == 1 ? "Fence " : "Fences ";
                    break;
                case MissionGoal.HAY:
                    mstr += amount == 1 ? "Hay Bale " : "Hay Bales ";
                    break;
                case MissionGoal.APPLETREE:
                    mstr += amount == 1 ? "Apple Tree " : "Apple Trees ";
                    break;
                case MissionGoal.WAGON:
                    mstr += amount == 1 ? "Wagon " : "Wagons ";
                    break;
                case MissionGoal.SIGN:
                    mstr += amount == 1 ? "Sign " : "Signs ";
                    break;
                case MissionGoal.TRAIN:
                    mstr += amount == 1 ? "Train Car " : "Train Cars ";
                    break;
                case MissionGoal.CORN:
                    mstr += amount == 1 ? "Cornstalk " : "Cornstalks ";
                    break;
                case MissionGoal.ALLIGATOR:
                    mstr += amount == 1 ? "Alligator " : "Alligators ";
                    break;
                case MissionGoal.CHICKEN:
                    mstr += amount == 1 ? "Chicken " : "Chickens ";
                    break;
                case MissionGoal.COW:
                    mstr += amount == 1 ? "Cow " : "Cows ";
                    break;
                case MissionGoal.CROW:
                    mstr += amount == 1 ? "Crow " : "Crows ";
                    break;
                case MissionGoal.DOG:
                    mstr += amount == 1 ? "Dog " : "Dogs ";
                    break;
                // Fish and Sheep use the same word for one or many.
                case MissionGoal.FISH:
                    mstr += "Fish ";
                    break;
                case MissionGoal.FROG:
                    mstr += amount == 1 ? "Frog " : "Frogs ";
                    break;
                case MissionGoal.PIG:
                    mstr += amount == 1 ? "Pig " : "Pigs ";
                    break;
                case MissionGoal.RABBIT:
                    mstr += amount == 1 ? "Rabbit " : "Rabbits ";
                    break;
                case MissionGoal.SHEEP:
                    mstr += "Sheep ";
                    break;
                case MissionGoal.COINS_COLLECT:
                    mstr += amount == 1 ? "Coin " : "Coins ";
                    break;
                case MissionGoal.KEYS_COLLECT:
                    mstr += amount == 1 ? "Key " : "Keys ";
                    break;
                case MissionGoal.DAYS:
                    mstr += amount == 1 ? "Day " : "Days ";
                    break;
                case MissionGoal.RUNS:
                    mstr += amount == 1 ? "Run " : "Runs ";
                    break;
                // Driving and jumping are both measured in meters.
                case MissionGoal.DRIVE:
                case MissionGoal.JUMP:
                    mstr += amount == 1 ? "Meter " : "Meters ";
                    break;
                case MissionGoal.ROCKET:
                    mstr += amount == 1 ? "Rocket " : "Rockets ";
                    break;
                case MissionGoal.MAGNET:
                    mstr += amount == 1 ? "Magnet " : "Magnets ";
                    break;
                case MissionGoal.SHIELD:
                    mstr += amount == 1 ? "Shield " : "Shields ";
                    break;
                default:
                    break;
            }

            if(scope == MissionScope.RUN)
                mstr += "in a single run ";

            // NONE adds nothing; any other modifier appends a phrase with no trailing space.
            if(modifier > MissionModifier.NONE)
            {
                if(modifier < MissionModifier.VW)
                    mstr += "with the ";
                else
                    mstr += "as ";

                switch(modifier)
                {
                    case MissionModifier.BUBBA:
                        mstr += "Bubba";
                        break;
                    case MissionModifier.COWGIRL:
                        mstr += "Cowgirl";
                        break;
                    case MissionModifier.HILLBILLY:
                        mstr += "Hillbilly";
                        break;
                    case MissionModifier.TRUCK:
                        mstr += "Truck";
                        break;
                    case MissionModifier.VW:
                        mstr += "Bug";
                        break;
                    case MissionModifier.BUGGY:
                        mstr += "Dune Buggy";
                        break;
                    case MissionModifier.TRACTOR:
                        mstr += "Tractor";
                        break;
                    default:
                        break;
                }
            }

            return mstr;
        }
		
        public MissionGoal goal;
        public MissionScope scope;
        public MissionModifier modifier;
        public int goalAmount;
        public int goalProgress;
        public int missionsVersion;
    }

    /// <summary>
    /// Compared with each saved mission's missionsVersion in UnMarshal.
    /// </summary>
    private const int version = 0;

    /// <summary>
    /// activeMissions is the manager's live array; updatedMissions holds only the missions advanced
    /// in that call, and is empty when sent from RefreshMissions.
    /// </summary>
    public delegate void MissionProgressDelegate(Mission[] activeMissions, Mission[] updatedMissions);
	public MissionProgressDelegate missionProgressDelegate;

    /// <summary>
    /// Receives true when the multiplier was raised, false when it was already at maxMultiplier and
    /// the free prize was flagged instead.
    /// </summary>
    public delegate void MissionSetCompleteDelegate(bool increasedMultiplier);
    public MissionSetCompleteDelegate missionSetCompleteDelegate;

    /// <summary>
    /// Counts missions that reach their target through ProgressMissions; while it is below 5,
    /// RandomMission halves new targets.
    /// </summary>
    int numCompletedMissions;

    /// <summary>
    /// The completion count must load before the slots, because RandomMission reads it while
    /// filling them. Slots fill in index order, so the duplicate-goal check in RandomMission sees
    /// earlier slots while later ones are still null.
    /// </summary>
    void Awake()
    {
        DontDestroyOnLoad(this.gameObject);

        missionsManager = this;
		
        if(PlayerPrefs.HasKey("missionMultiplier"))
            multiplier = PlayerPrefs.GetInt("missionMultiplier");
        else
            multiplier = 1;
		
        // Keeps a saved value in 1..maxMultiplier, so a missing or out-of-range entry still yields
        // a usable multiplier.
        multiplier = Mathf.Clamp(multiplier,1,maxMultiplier);

        if(PlayerPrefs.HasKey("numCompletedMissions"))
            numCompletedMissions = PlayerPrefs.GetInt("numCompletedMissions");
        else
            numCompletedMissions = 0;

        for (int i=0; i<activeMissions.Length; ++i)
        {
            Mission mission = null;

            if (PlayerPrefs.HasKey("activeMission" + i))
                mission = Mission.UnMarshal(PlayerPrefs.GetString("activeMission" + i));

            if (mission == null)
                mission = RandomMission();

            activeMissions[i] = mission;
        }

        foreach(var mission in activeMissions)
        {
            Debug.Log(mission.Stringify());
        }

        // Registers the logger, so every progress update is written to the console.
        missionProgressDelegate += TestDelegate;
    }

    void TestDelegate(Mission[] allMissions, Mission[] updatedMissions)
    {
        Debug.Log("Updated missions:");
        foreach(var t in allMissions)
        {
            Debug.Log("\t" + t.Stringify());
        }
    }

    /// <summary>
    /// Returns the instance from the most recent Awake; null before any Awake has run.
    /// </summary>
    public static MissionsManager Instance()
    {
        return missionsManager;
    }

    /// <summary>
    /// num must be 0, 1 or 2, the slot count of activeMissions.
    /// </summary>
    public Mission GetActiveMission(int num)
    {
        return activeMissions[num];
    }

    void OnApplicationPause(bool pausing)
    {
        if (pausing)
            SaveMissions();
    }

    void OnApplicationQuit()
    {
        SaveMissions();
    }

    /// <summary>
    /// Null slots and empty JSON are skipped, which leaves the previously saved string for that
    /// slot in PlayerPrefs.
    /// </summary>
    public void SaveMissions()
    {
        PlayerPrefs.SetInt("missionMultiplier", multiplier);
        PlayerPrefs.SetInt("numCompletedMissions", numCompletedMissions);

        for (int i = 0; i < activeMissions.Length; ++i)
        {
            if(activeMissions[i] == null)
                continue;
            string ms = activeMissions[i].Marshal();
            if (string.IsNullOrEmpty(ms))
                continue;

            PlayerPrefs.SetString("activeMission" + i, ms);
        }
        // Flushes PlayerPrefs to disk so the values survive the app being killed while paused.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Weighted pick: weights sum to 223, and the first row whose running total exceeds num wins.
    /// num 0 to 9 picks FENCE, and num 170 picks KEYS_COLLECT, since the sum before it is 170 and
    /// after it 171. FISH has no row, so it is never chosen.
    /// </summary>
    public Mission RandomMission()
    {
        int totalWeight = 0;
        foreach(var mc in missionConstraints)
        {
            totalWeight += mc.weight;
        }

        // Integer Random.Range excludes the maximum, giving 0..totalWeight-1.
        int num = UnityEngine.Random.Range(0,totalWeight);
        int partialSum = 0;
        // Fallback used only when the loop never breaks, which needs every weight to be zero.
        MissionConstraint constraint = missionConstraints[missionConstraints.Length-1];

        foreach(var mc in missionConstraints)
        {
            partialSum += mc.weight;
            if(num < partialSum)
            {
                constraint = mc;
                break;
            }
        }

        // Rows not marked global-only get GLOBAL or RUN with equal chance.
        MissionScope scope = constraint.globalScopeOnly ? MissionScope.GLOBAL : 
                                            UnityEngine.Random.Range(0,2) == 0 ? MissionScope.GLOBAL : MissionScope.RUN;

        // Modifiers are always NONE here. The +1 makes the row's maximum reachable: a RUN FENCE
        // target lies in 8..20.
        Mission m = new Mission(constraint.goal,
                        scope,
                        MissionModifier.NONE,
                        UnityEngine.Random.Range(scope == MissionScope.GLOBAL ? constraint.minGlobalGoal :  constraint.minRunGoal, 
                                                scope == MissionScope.GLOBAL ? constraint.maxGlobalGoal + 1 :  constraint.maxRunGoal + 1)
                        );

        // Integer halving rounds down, and the floor of 1 keeps a halved target of 0 from
        // completing at once: a RUN KEYS_COLLECT target of 1 halves to 0, then becomes 1.
        if(numCompletedMissions < 5)
        {
            m.goalAmount /= 2;
            if(m.goalAmount <= 0)
                m.goalAmount = 1;
        }

        // Rerolls recursively until the goal differs from every filled slot. During a set re-roll,
        // slot i still holds its old mission, so the new goal also differs from the one it
        // replaces.
        foreach(var em in activeMissions)
        {
            if(em != null && em.goal == m.goal)
                return RandomMission();
        }

        return m;
    }

    /// <summary>
    /// Replaces the previous run's modifiers, with null meaning none, then resets every slot, so
    /// activeMissions must already be filled by Awake.
    /// </summary>
    public void SetupRun(MissionModifier[] missionModifiers)
    {
        activeModifiers.Clear();
        if (missionModifiers != null)
        {
            foreach(var mod in missionModifiers)
            {
                activeModifiers.Add(mod);
            }
        }

        foreach(var mission in activeMissions)
        {
            mission.Reset();
        }
    }

    /// <summary>
    /// A mission advances only if its goal matches, its modifier is NONE or among those given to
    /// SetupRun, and it is not yet complete. numCompletedMissions rises only on the call that moves
    /// a mission to completion.
    /// </summary>
    public void ProgressMissions(MissionGoal goalType, int amount = 1)
    {
        List<Mission> updatedMissions = new List<Mission>();

        foreach(var mission in activeMissions)
        {
            if(mission.goal != goalType)
                continue;
            if(mission.modifier != MissionModifier.NONE && !activeModifiers.Contains(mission.modifier))
                continue;
            if(mission.IsCompleted())
                continue;

            mission.Progress(amount);
            updatedMissions.Add(mission);

            if(mission.IsCompleted())
                numCompletedMissions++;
        }

        // Nothing is reported or re-rolled when no mission matched.
        if(updatedMissions.Count > 0)
        {
            bool allMissionsCompleted = true;
            foreach(var mission in activeMissions)
            {
                if(!mission.IsCompleted())
                {
                    allMissionsCompleted = false;
                    break;
                }
            }

            if(allMissionsCompleted)
            {
                if(multiplier < maxMultiplier)
                {
                    multiplier++;
                    if(missionSetCompleteDelegate != null)
                        missionSetCompleteDelegate(true);
                }
                else
                {
                    MissionsManager.earnedFreePrize = true;
                    if(missionSetCompleteDelegate != null)
                        missionSetCompleteDelegate(false);
                }

                // Slots fill in order, so each new mission is checked against the ones already
                // rolled.
                for(int i = 0; i < activeMissions.Length; i++)
                {
                    activeMissions[i] = RandomMission();
                }
            }

            // Sent after any re-roll, so activeMissions is the new set while updatedMissions holds
            // the missions just finished.
            if(missionProgressDelegate != null)
                missionProgressDelegate(activeMissions, updatedMissions.ToArray());
        }
    }

    /// <summary>
    /// Marks one mission finished at once. This path does not add to numCompletedMissions and
    /// raises no progress event. Set completion here raises the multiplier below the cap, earns the
    /// free prize at it, and re-rolls every slot.
    /// </summary>
    public void SkipMission(int num)
    {
        // Adding the full goalAmount always reaches the cap, whatever the current progress.
        activeMissions[num].Progress(activeMissions[num].goalAmount);
        
        bool allMissionsCompleted = true;
        foreach(var mission in activeMissions)
        {
            if(!mission.IsCompleted())
            {
                allMissionsCompleted = false;
                break;
            }
        }

        if(allMissionsCompleted)
        {
            if(multiplier < maxMultiplier)
            {
                multiplier++;
                if(missionSetCompleteDelegate != null)
                    missionSetCompleteDelegate(true);
            }
            else
            {
                MissionsManager.earnedFreePrize = true;
                if(missionSetCompleteDelegate != null)
                    missionSetCompleteDelegate(false);
            }

            for(int i = 0; i < activeMissions.Length; i++)
            {
                activeMissions[i] = RandomMission();
            }
        }
    }

    /// <summary>
    /// Lets listeners redraw from the current missions without claiming any were updated.
    /// </summary>
    public void RefreshMissions()
    {
        if(missionProgressDelegate != null)
            missionProgressDelegate(activeMissions, new Mission[0]);
    }


    /// <summary>
    /// FISH and NONE have no row, so neither can be rolled. Rows may come in any order, since
    /// lookup is by running weight.
    /// </summary>
    private MissionConstraint[] missionConstraints = new MissionConstraint[]
        {   // Goal, GlobalOnly, CanHaveModifiers, MinGlobalGoal, MaxGlobalGoal, MinRunGoal, MaxRunGoal, Weight
            new MissionConstraint(MissionGoal.FENCE,            false, true, 30, 100, 8, 20, 10),
            new MissionConstraint(MissionGoal.HAY,              false, true, 5, 24, 2, 6, 10),
            new MissionConstraint(MissionGoal.APPLETREE,        false, true, 5, 24, 2, 4, 10),
            new MissionConstraint(MissionGoal.WAGON,            false, true, 4, 16, 2, 3, 10),
            new MissionConstraint(MissionGoal.SIGN,             false, true, 5, 18, 2, 4, 10),
            new MissionConstraint(MissionGoal.TRAIN,            false, true, 3, 14, 1, 3, 10),
            new MissionConstraint(MissionGoal.CORN,             false, true, 20, 100, 3, 10, 10),
            new MissionConstraint(MissionGoal.ALLIGATOR,       false, true,     4, 15, 2, 4, 10),
            new MissionConstraint(MissionGoal.CHICKEN,          false, true, 10, 64, 2, 10, 10),
            new MissionConstraint(MissionGoal.COW,              false, true, 10, 64, 2, 6, 10),
            new MissionConstraint(MissionGoal.CROW,             false, true, 3, 20, 1, 2, 10),
            new MissionConstraint(MissionGoal.DOG,              false, true, 10, 64, 2, 6, 10),
            new MissionConstraint(MissionGoal.FROG,             false, true, 2, 10, 1, 3, 10),
            new MissionConstraint(MissionGoal.PIG,              false, true, 10, 64, 2, 6, 10),
            new MissionConstraint(MissionGoal.RABBIT,           false, true, 10, 64, 2, 8, 10),
            new MissionConstraint(MissionGoal.SHEEP,            false, true, 10, 64, 2, 8, 10),
            new MissionConstraint(MissionGoal.COINS_COLLECT,    false, true, 800, 4000, 40, 300, 10),
            new MissionConstraint(MissionGoal.KEYS_COLLECT,     false, true, 2, 6, 1, 1, 1),
            new MissionConstraint(MissionGoal.DAYS,             true, false, 3, 6, 10, 20, 1),
            new MissionConstraint(MissionGoal.RUNS,             true, true, 8, 30, 10, 20, 10),
            new MissionConstraint(MissionGoal.DRIVE,            false, true, 4000, 25000, 250, 1000, 10),
            new MissionConstraint(MissionGoal.JUMP,             false, true, 500, 1000, 10, 25, 10),
            new MissionConstraint(MissionGoal.ROCKET,           false, true, 4, 24, 1, 4, 7),
            new MissionConstraint(MissionGoal.MAGNET,           false, true, 4, 24, 1, 4, 7),
            new MissionConstraint(MissionGoal.SHIELD,           false, true, 4, 24, 1, 4, 7)
        };

    /// <summary>
    /// The multiplier rises by one per completed set until it reaches this value.
    /// </summary>
    public const int maxMultiplier = 20;
    /// <summary>
    /// Static, so the value is shared by all code and persists across scenes; Awake keeps it within
    /// 1..maxMultiplier.
    /// </summary>
    public static int multiplier;

    /// <summary>
    /// Filled by SetupRun and checked by ProgressMissions for missions with a modifier.
    /// </summary>
    private List<MissionModifier> activeModifiers = new List<MissionModifier>();
    /// <summary>
    /// The array length sets the slot count that every loop and save key uses.
    /// </summary>
    private Mission[] activeMissions = new Mission[3];

    private static MissionsManager missionsManager;

    /// <summary>
    /// Only ever set to true by this class.
    /// </summary>
    public static bool earnedFreePrize = false;

    private static int testGoal;
}
