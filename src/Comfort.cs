using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace OdinsHearth;

internal sealed class ComfortPiece
{
  public Piece Piece;
  public string Token;
  public Piece.ComfortGroup Group;
  public int Comfort;
  public Verdict Verdict;
  public ComfortPiece BeatenBy;
}

internal sealed class Material
{
  public string Token, Name;
  public int Need, Have;
  /// <summary>
  /// Missing is clamped, so carrying more than needed reads as 0, never as a negative number.
  /// </summary>
  public int Missing => Math.Max(0, Need - Have);
}

internal sealed class Suggestion
{
  public Piece Prefab;
  public string Name;
  public Piece.ComfortGroup Group;
  public int Gain;
  public bool Free;
  public string Station;
  public bool StationInRange;
  public bool ReadyToBuild;
  public bool Known;
  public readonly List<Material> Materials = [];
  public int Missing;
  public int Total;
}

internal sealed class FireInfo
{
  public string Name;
  public bool Burning, Endless;
  public float SecondsLeft;
  public int ToFill;
  public string FuelName;
}

internal sealed class HearthReport
{
  public int Level, PersonalBest;
  public bool Sheltered, NearFire, Resting;
  public float RestingFor, RestDelay;
  public bool Rested;
  public float RestedLeft, RestedWouldLast;
  public readonly List<string> NotRestingBecause = [];
  public readonly List<ComfortPiece> Pieces = [];

  /// <summary>
  /// Your level if every nearby piece stood under a roof - what you'd get if
  /// you moved to shelter right now. It equals <see cref="Level" /> when you
  /// already are.
  /// </summary>
  public int ShelteredLevel;

  /// <summary>What to build, the cheapest first. More when alternatives are on.</summary>
  public readonly List<Suggestion> Suggestions = [];

  /// <summary>Nothing buildable adds anything here: you're at the most this spot gives you.</summary>
  public bool NothingLeftToBuild;

  /// <summary>The fireplaces among the pieces: how they burn and how much fuel would fill them.</summary>
  public readonly List<FireInfo> Fires = [];

  /// <summary>The most this spot could ever give you.</summary>
  public int MaxLevel;

  /// <summary>The cheapest set that reaches it: one per group along the way. Empty when you're there already.</summary>
  public readonly List<Suggestion> Road = [];
  public readonly List<Material> RoadMaterials = [];

  // One better spot within a few strides, if you care to walk six metres. Nothing here when the
  // one you're on is already the best there is.
  public bool BetterSpot;
  public Vector3 SpotOffset;
  public int SpotLevel;
}

internal static class Comfort
{
  private static float _radius = 10f;
  private static bool _warnedMismatch;
  private static readonly List<Piece> Nearby = [];

  /// <summary>Every build piece in the game that gives comfort, gathered once: the tables that hold them barely change.</summary>
  private static readonly List<Piece> Candidates = [];

  private static int _candidateSource = -1;

  /// <summary>
  /// The comfort radius is a compile-time constant in the game's assembly, so a hard-coded copy would
  /// silently go stale. Read it back at startup and keep your own figure if that fails.
  /// </summary>
  internal static bool Init()
  {
    try
    {
      // If the method can't be found, the catch block turns it into a false return instead of
      // failing later during Compute.
      if (AccessTools.Method(typeof(SE_Rested), "CalculateComfortLevel",
            [typeof(bool), typeof(Vector3)]) == null)
        throw new MissingMethodException("SE_Rested.CalculateComfortLevel(bool, Vector3)");

      // GetRawConstantValue reads a const field's literal, which is the only way to get it, since
      // the value is inlined where it is used.
      if (AccessTools.Field(typeof(SE_Rested), "c_ComfortRadius")?
            .GetRawConstantValue() is float f && f > 0)
        _radius = f;
      else
        Plugin.Log.LogWarning(
          $"Couldn't read the comfort radius from the game; assuming {_radius} m.");

      return true;
    }
    catch (Exception ex)
    {
      Plugin.Log.LogError(
        "Couldn't find Valheim's comfort code; a game update may have changed it. The hearth is cold. " +
        $"({ex.Message})");
      return false;
    }
  }

  internal static HearthReport Compute()
  {
    var p = Player.m_localPlayer;
    if (p == null || ObjectDB.instance == null) return null;

    var at = p.transform.position;
    var r = new HearthReport { Sheltered = p.InShelter() };
    r.Level = SE_Rested.CalculateComfortLevel(r.Sheltered, at);
    // Saves a second game call when already sheltered, since the two figures are then equal.
    r.ShelteredLevel = r.Sheltered ? r.Level : SE_Rested.CalculateComfortLevel(true, at);
    if (Game.instance != null && Game.instance.GetPlayerProfile() != null)
      r.PersonalBest =
        Math.Max(r.Level,
          (int)Game.instance.GetPlayerProfile().GetStat(PlayerStatType.LongestComfortStreak));

    Nearby.Clear();
    Piece.GetAllComfortPiecesInRadius(at, _radius, Nearby);
    foreach (var pc in Nearby)
      r.Pieces.Add(new ComfortPiece
      {
        Piece = pc,
        Token = pc.m_name,
        Group = pc.m_comfortGroup,
        Comfort = pc.GetComfort(),
      });

    // Our replay and the game's SE_Rested.CalculateComfortLevel answer the same question. Keep the
    // game's. If their figures ever diverge the game has changed its rules, and one line in the log
    // beats the mod silently showing wrong numbers.
    var replayed = Replay(r.Pieces, true);
    if (replayed != r.ShelteredLevel && !_warnedMismatch)
    {
      _warnedMismatch = true;
      Plugin.Log.LogWarning(
        $"Comfort rules may have changed: the game says {r.ShelteredLevel}, the hearth's replay " +
        $"says {replayed}. The level shown is the game's; the piece lists may be off.");
    }

    ReadRest(p, r);
    ReadFires(r);

    // Trial levels are always replayed as sheltered. They are only comparable with Level when you
    // actually are sheltered.
    if (r.Sheltered)
    {
      if (Plugin.ShowNextStep.Value || Plugin.ShowRoadToMax.Value) Suggest(p, at, r);
    }

    if (Plugin.ShowBetterSpot.Value) FindBetterSpot(p, r);

    return r;
  }

  /// <summary>
  /// Checking a spot means standing in it: walk outwards a step and ask whether the ground there
  /// answers, under a roof, with room to stand and not cut off from where you are. Only a
  /// spot that beats the level here counts.
  /// </summary>
  private static void FindBetterSpot(Player p, HearthReport r)
  {
    var at = p.transform.position;
    // The scan is cached. It reruns only after 3 seconds have passed or after the player has moved
    // more than 1 m; otherwise the last answer is reused.
    if (Time.time - _spotCheckedAt > 3f || Vector3.Distance(at, _spotCheckedFrom) > 1f)
    {
      _spotCheckedAt = Time.time;
      _spotCheckedFrom = at;
      _spotFound = false;
      // Everything a body can stand on, vehicles included.
      if (_solidMask == 0)
        _solidMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain",
          "vehicle");
      // Lines of sight run from the body's centre.
      var look = p.GetCenterPoint() - at;
      var eyes = at + look;
      var best = r.Level;
      // With a 6 m range and a 1.5 m step, this is a 9 x 9 grid. The circle test below trims it to
      // the cells within 6 m, minus your own cell.
      for (var dx = -SpotRange; dx <= SpotRange; dx += SpotStep)
        for (var dz = -SpotRange; dz <= SpotRange; dz += SpotStep)
        {
          if (dx * dx + dz * dz > SpotRange * SpotRange || (dx == 0 && dz == 0)) continue;

          // The ray starts 1.2 m above the cell and reaches 2.5 m down, so it finds ground from
          // 1.2 m above to 1.3 m below your feet.
          if (!Physics.Raycast(at + new Vector3(dx, 1.2f, dz), Vector3.down, out var hit, 2.5f,
                _solidMask)) continue;

          var stand = hit.point;
          // Anything more than 1.2 m up or down is treated as another floor, not a step away.
          if (Mathf.Abs(stand.y - at.y) > 1.2f) continue;
          // Room to stand, and a clear line onto the spot.
          if (Physics.CheckCapsule(stand + Vector3.up * 0.5f, stand + Vector3.up * 1.6f, 0.3f,
                _solidMask)) continue;
          // The sight line runs from your centre to the same height over the spot, so a wall
          // between you and the spot rules it out.
          if (Physics.Linecast(eyes, stand + look, _solidMask)) continue;

          Cover.GetCoverForPoint(stand + look, out var depth, out var inside, 0.5f);
          if (depth < 0.8f || !inside) continue; // too little cover or no roof: not a room

          var level = SE_Rested.CalculateComfortLevel(true, stand);
          // Only a strict improvement is kept, so ties with the current level, or with an earlier
          // find, never replace it.
          if (level <= best) continue;

          best = level;
          _spotFound = true;
          _spotOffset = stand - at;
          _spotLevel = level;
        }
    }

    // The cached find is checked again against the current level, because the level may have risen
    // since the scan.
    r.BetterSpot = _spotFound && _spotLevel > r.Level;
    r.SpotOffset = _spotOffset;
    r.SpotLevel = _spotLevel;
  }

  /// <summary>
  /// The game's own sort (SE_Rested.CalculateComfortLevel): by group, then best comfort first, then
  /// by name, descending. Which piece of a group stays and which is "worse than one already
  /// counted" depends on this exact order, so the replay can't be tidier than the game itself.
  /// </summary>
  private static int Sort(ComfortPiece a, ComfortPiece b)
  {
    if (a.Group != b.Group) return a.Group.CompareTo(b.Group);
    // Within a group, the highest comfort comes first, so the piece that is kept is the best one.
    if (a.Comfort != b.Comfort) return b.Comfort.CompareTo(a.Comfort);
    // The name order is descending ordinal, so equal tokens end up adjacent and the duplicate
    // check against index - 1 catches them.
    return string.CompareOrdinal(b.Token, a.Token);
  }

  private static int Replay(List<ComfortPiece> pieces, bool sheltered)
  {
    // Unsheltered, the level is always 1 and no piece counts; sheltered, it starts at 2 before
    // pieces are added.
    var level = 1;
    if (!sheltered) return level;
    level++;

    // This sorts the caller's list in place and writes Verdict and BeatenBy onto its pieces.
    // Callers that need the list untouched go through LevelWith.
    pieces.Sort(Sort);

    // Only a worse copy of THE PIECE AHEAD can be dropped - the game's comparison is index - 1, not
    // "any group already counted". The list is already the order the game iterates in.
    ComfortPiece counted = null;
    for (var i = 0; i < pieces.Count; i++)
    {
      var pc = pieces[i];
      if (i > 0)
      {
        var prev = pieces[i - 1];
        // Group 0 means no group, so ungrouped pieces are never outranked. They can only drop out
        // as a duplicate of the same token directly ahead.
        var worse = pc.Group != 0 && pc.Group == prev.Group;
        var duplicate = pc.Token == prev.Token;
        if (worse || duplicate)
        {
          // A zero-comfort piece is reported as Unlit whether it was dropped or counted, so an
          // unlit fire never shows as outranked.
          pc.Verdict = pc.Comfort == 0 ? Verdict.Unlit : worse ? Verdict.BeatenInGroup : Verdict.Duplicate;
          // BeatenBy is the last piece that counted, which is not always the piece directly ahead.
          // It stays null when the very first pieces were dropped.
          pc.BeatenBy = counted;
          continue;
        }
      }

      // Worked example, sheltered: group A pieces with comfort 2 and 1, plus one ungrouped piece
      // with comfort 1, give 2 + 2 + 1 = 5. The second A piece is BeatenInGroup.
      level += pc.Comfort;
      pc.Verdict = pc.Comfort == 0 ? Verdict.Unlit : Verdict.Counted;
      counted = pc;
    }

    return level;
  }

  /// <summary>
  /// The same replay with a piece added - for asking "do I reach the next level?" The scene isn't
  /// modified.
  /// </summary>
  /// <param name="extra">null to ask about the spot as it is.</param>
  private static int LevelWith(List<ComfortPiece> pieces, ComfortPiece extra)
  {
    // Fresh copies keep Replay's in-place sort and verdicts off the report's own pieces.
    var copy = new List<ComfortPiece>(pieces.Count + 1);
    foreach (var pc in pieces)
      copy.Add(new ComfortPiece { Piece = pc.Piece, Token = pc.Token, Group = pc.Group, Comfort = pc.Comfort });
    if (extra != null) copy.Add(extra);
    return Replay(copy, true);
  }

  private static void ReadRest(Player player, HearthReport r)
  {
    var se = player.GetSEMan();
    r.NearFire = se.HaveStatusEffect(SEMan.s_statusEffectCampFire);
    var rested = se.GetStatusEffect(SEMan.s_statusEffectRested);
    if (rested != null)
    {
      r.Rested = true;
      r.RestedLeft = rested.GetRemaningTime();
    }

    var resting = se.GetStatusEffect(SEMan.s_statusEffectResting);
    if (resting != null)
    {
      r.Resting = true;
      r.RestingFor = resting.GetDuration();
      r.RestDelay = resting is SE_Cozy cozy ? cozy.m_delay : 0;
    }

    // What a night at our level is worth (SE_Rested.ApplyComfort: base + (level - 1) * per-level).
    if (ObjectDB.instance.GetStatusEffect(SEMan.s_statusEffectRested) is SE_Rested restedTemplate)
      r.RestedWouldLast = restedTemplate.m_baseTTL +
                          (r.Level - 1) * restedTemplate.m_TTLPerComfortLevel;

    // Not resting: spell out what's stopping it, the game only ever shows
    // "Camp fire nearby!". (SE_Cozy.UpdateStatusEffect's own conditions, without the delay.)
    if (!r.Resting)
    {
      // A cozy area at the player's position lifts the wet and cold blocks, as the two checks
      // below show.
      var inBed = EffectArea.IsPointInsideArea(player.transform.position, EffectArea.Type.WarmCozyArea, 1f) != null;
      if (!r.NearFire) r.NotRestingBecause.Add("no fire close by");
      if (!r.Sheltered && !player.IsSitting()) r.NotRestingBecause.Add("sit down or get under a roof");
      if (se.HaveStatusEffect(SEMan.s_statusEffectWet) && !inBed) r.NotRestingBecause.Add("you're wet");
      if (!inBed && (se.HaveStatusEffect(SEMan.s_statusEffectCold) ||
                     se.HaveStatusEffect(SEMan.s_statusEffectFreezing)))
        r.NotRestingBecause.Add("you're cold");
      if (se.HaveStatusEffect(SEMan.s_statusEffectBurning)) r.NotRestingBecause.Add("you're on fire");
      if (player.IsSensed()) r.NotRestingBecause.Add("something has your scent");
    }
  }

  /// <summary>Every build piece that could give comfort, gathered once per table the game holds.</summary>
  private static void LoadCandidates()
  {
    var db = ObjectDB.instance;
    // New instance or a different number of items: gather again.
    var stamp = db.GetInstanceID() ^ db.m_items.Count;
    // The stamp starts at -1, and an empty list always forces a gather, so the first call and a
    // table with no comfort pieces are retried.
    if (stamp == _candidateSource && Candidates.Count > 0) return;

    _candidateSource = stamp;
    Candidates.Clear();
    var tables = new HashSet<PieceTable>();
    foreach (var item in db.m_items)
    {
      var table = item ? item.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_buildPieces : null;
      // Several tools can share one table; the set makes sure each table is read once.
      if (table == null || !tables.Add(table)) continue;
      foreach (var prefab in table.m_pieces)
      {
        var piece = prefab ? prefab.GetComponent<Piece>() : null;
        if (piece == null || piece.m_comfort <= 0 || !piece.m_enabled) continue;
        Candidates.Add(piece);
      }
    }

    Plugin.Log.LogInfo($"Found {Candidates.Count} comfort pieces across {tables.Count} build tools.");
  }

  /// <summary>
  /// Every comfort piece that would raise the level here, priced against what you carry.
  /// </summary>
  private static void Suggest(Player player, Vector3 at, HearthReport r)
  {
    LoadCandidates();

    var cheat = player.NoCostCheat();
    var inventory = player.GetInventory();
    var seen = new HashSet<string>();
    var all = new List<Suggestion>();
    foreach (var prefab in Candidates)
    {
      // The same piece can appear under several tools. Only the first one is priced.
      if (!seen.Add(prefab.m_name)) continue; // two build tools share a piece

      var known = cheat || player.IsRecipeKnown(prefab.m_name);
      if (Plugin.KnownPiecesOnly.Value && !known) continue;
      if (prefab.m_dlc.Length > 0 &&
          (DLCMan.instance == null || !DLCMan.instance.IsDLCInstalled(prefab.m_dlc))) continue;

      var trial = LevelWith(r.Pieces, Trial(prefab));
      // A candidate is judged by the whole replayed level, so a piece outranked by a better one of
      // its group already standing adds nothing and is skipped.
      if (trial <= r.Level) continue; // adds nothing here

      var s = new Suggestion
      {
        Prefab = prefab,
        Name = Localize(prefab.m_name),
        Group = prefab.m_comfortGroup,
        Gain = trial - r.Level,
        Known = known,
        Free = cheat || ZoneSystem.instance != null &&
               ZoneSystem.instance.GetGlobalKey(prefab.FreeBuildKey()),
      };
      if (prefab.m_craftingStation != null)
      {
        s.Station = Localize(prefab.m_craftingStation.m_name);
        s.StationInRange = cheat ||
                           CraftingStation.HaveBuildStationInRange(prefab.m_craftingStation.m_name, at) !=
                           null ||
                           ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoWorkbench);
      }

      foreach (var req in prefab.m_resources)
      {
        if (req.m_resItem == null || req.m_amount <= 0) continue;
        var token = req.m_resItem.m_itemData.m_shared.m_name;
        var m = new Material
        {
          Token = token,
          Name = Localize(token),
          Need = req.m_amount,
          Have = inventory?.CountItems(token) ?? 0,
        };
        s.Materials.Add(m);
        // Free pieces still list their materials, but they add nothing to Missing or Total, so
        // they sort as the cheapest.
        if (s.Free) continue;
        s.Missing += m.Missing;
        s.Total += m.Need;
      }

      // A free piece is ready when its station, if it has one, is in range; otherwise the game's
      // own requirement check decides.
      s.ReadyToBuild = s.Free ? s.Station == null || s.StationInRange : player.HaveRequirements(prefab);
      all.Add(s);
    }

    all.Sort(Cheapest);
    // This means no candidate raised the level at all, not that suggestions were merely cut down
    // by the Alternatives limit.
    r.NothingLeftToBuild = all.Count == 0;

    // The cheapest first. With alternatives on, the next runners-up too, so you can choose
    // between materials you have and ones you don't at hand.
    for (var i = 0; i < all.Count && i <= Plugin.Alternatives.Value; i++)
      r.Suggestions.Add(all[i]);

    if (Plugin.ShowRoadToMax.Value) PlanRoad(r, all);
  }

  private static int Cheapest(Suggestion a, Suggestion b)
  {
    // Ordering: fewest missing items first, then fewest items overall, then the bigger gain, then
    // a station in range, then the name.
    if (a.Missing != b.Missing) return a.Missing.CompareTo(b.Missing);
    if (a.Total != b.Total) return a.Total.CompareTo(b.Total);
    if (a.Gain != b.Gain) return b.Gain.CompareTo(a.Gain);
    if (a.StationInRange != b.StationInRange) return b.StationInRange.CompareTo(a.StationInRange);
    return string.CompareOrdinal(a.Name, b.Name);
  }

  /// <summary>A prefab's piece as if it stood in the room you're in: its own comfort and group.</summary>
  private static ComfortPiece Trial(Piece prefab) => new()
  {
    Token = prefab.m_name,
    Group = prefab.m_comfortGroup,
    Comfort = prefab.m_comfort,
  };

  /// <summary>
  /// The best piece of each group plus every piece without one, cheapest first: what reaching the
  /// most this spot gives would take, with the materials pooled.
  /// </summary>
  private static void PlanRoad(HearthReport r, List<Suggestion> options)
  {
    var best = new Dictionary<Piece.ComfortGroup, Suggestion>();
    var loose = new List<Suggestion>();
    foreach (var s in options)
    {
      if (s.Group == 0)
      {
        loose.Add(s);
        continue;
      }

      // Per group, only the highest comfort option is kept. Ties keep the cheaper one, since the
      // options arrive already sorted.
      if (!best.TryGetValue(s.Group, out var kept) || s.Prefab.m_comfort > kept.Prefab.m_comfort)
        best[s.Group] = s;
    }

    loose.AddRange(best.Values);
    loose.Sort(Cheapest);

    // This is a shallow list; LevelWith copies the pieces, so the report's pieces keep their
    // verdicts.
    var trial = new List<ComfortPiece>(r.Pieces);
    foreach (var s in loose) trial.Add(Trial(s.Prefab));
    r.MaxLevel = LevelWith(trial, null);
    // If the plan can't beat the current level, Road and RoadMaterials stay empty.
    if (r.MaxLevel <= r.Level) return; // the most this spot gives, already

    var pooled = new Dictionary<string, Material>();
    foreach (var s in loose)
    {
      r.Road.Add(s);
      if (s.Free) continue;
      foreach (var m in s.Materials)
      {
        if (!pooled.TryGetValue(m.Token, out var mine))
        {
          // Have comes from the first suggestion that needs this item. Every option counts the
          // same inventory, so it matches the others.
          mine = new Material { Token = m.Token, Name = m.Name, Have = m.Have };
          pooled[m.Token] = mine;
          r.RoadMaterials.Add(mine);
        }

        // Needs add up across the road. For example, two pieces needing 4 and 6 of the same item
        // pool to 10.
        mine.Need += m.Need;
      }
    }

    // What it all needs, lacking first.
    r.RoadMaterials.Sort((a, b) => a.Missing == b.Missing
      ? string.CompareOrdinal(a.Name, b.Name)
      : b.Missing.CompareTo(a.Missing));
  }

  // The spot walk: when and where the last answer was, what it found, how many metres it covers,
  // and the ground trace's layer mask, found once.
  private static float _spotCheckedAt = -100f;
  private static Vector3 _spotCheckedFrom;
  private static bool _spotFound;
  private static Vector3 _spotOffset;
  private static int _spotLevel;
  private const float SpotRange = 6f;
  private const float SpotStep = 1.5f;
  private static int _solidMask;

  private static void ReadFires(HearthReport r)
  {
    foreach (var pc in r.Pieces)
    {
      // Only pieces that count or stand unlit.
      if (pc.Verdict != Verdict.Counted && pc.Verdict != Verdict.Unlit) continue;
      var fire = pc.Piece ? pc.Piece.GetComponent<Fireplace>() : null;
      var znet = fire ? fire.GetComponent<ZNetView>() : null;
      var zdo = znet && znet.IsValid() ? znet.GetZDO() : null;
      // Pieces without a fireplace, or whose network object isn't valid, are left out of the fire
      // list.
      if (zdo == null) continue;

      var fuel = zdo.GetFloat(ZDOVars.s_fuel);
      r.Fires.Add(new FireInfo
      {
        Name = Localize(pc.Token),
        Burning = fire.IsBurning(),
        Endless = fire.m_infiniteFuel,
        SecondsLeft = Mathf.Max(0f, fuel) * fire.m_secPerFuel,
        ToFill = fire.m_canRefill ? Mathf.Max(0, Mathf.FloorToInt(fire.m_maxFuel - fuel)) : 0,
        FuelName = fire.m_fuelItem ? Localize(fire.m_fuelItem.m_itemData.m_shared.m_name) : null,
      });
    }
  }

  /// <summary>
  /// The token in the player's language, or the bare token while the game's localization isn't up.
  /// </summary>
  internal static string Localize(string token) =>
    Localization.instance != null ? Localization.instance.Localize(token) : token;
}
