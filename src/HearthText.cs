/*
 * Builds the rich-text board text for a HearthReport: a title, an optional remark in Odin's voice,
 * then status, better spot, fires, counted and ignored pieces, next step and road-to-max sections,
 * each switched on or off by a Plugin setting. Body clears one shared static StringBuilder, and
 * each Append helper writes into it in a fixed order, so the helpers must run inside Body after
 * that Clear. NewVisit rerolls the _visit seed that Remark uses to pick one line from a pool built
 * from a comfort tier plus extra pools for current problems. Colors are Unity rich-text color tags
 * built from the constants.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace OdinsHearth
{
	/// <summary>
	/// Everything Odin says, and the board text built from a <see cref="HearthReport"/>.
	/// </summary>
	internal static class HearthText
	{
		/// <summary>
		/// Value highlights numbers, Good and Bad mark favorable and unfavorable states,
		/// FlavorColor tints the remark and NoteColor dims asides.
		/// </summary>
		private const string Value = "orange";
		private const string Good = "#9CCC65";
		private const string Bad = "#E57373";
		private const string FlavorColor = "#B9B3A8";
		private const string NoteColor = "#B0B0B0";

		/// <summary>
		/// Picks one of several comments, stable for the whole visit rather than per
		/// refresh, so the board doesn't turn into a slot machine.
		/// </summary>
		private static int _visit;

		/// <summary>
		/// Concatenated at compile time from NoteColor, so it stays a const; the note is shrunk to
		/// 60% size.
		/// </summary>
		internal const string ScrollHint = "  <size=60%><color=" + NoteColor + ">(scroll for more)</color></size>";

		/// <summary>
		/// Random.Range with int bounds excludes the maximum, giving 0 to 1048575, always
		/// non-negative, so the modulo in Remark always yields a valid index.
		/// </summary>
		internal static void NewVisit() { _visit = Random.Range(0, 1 << 20); }

		internal static string Title(HearthReport r) { return $"Comfort level {r.Level}"; }

		/// <summary>
		/// Odin's voice, by comfort, with extra lines for whatever is holding the comfort back.
		/// </summary>
		private static string Remark(HearthReport r)
		{
			// Copies the tier array into a new list so the AddRange calls below never touch the
			// static arrays.
			var pool = new List<string>(Tier(r));
			// Sheltered but no fire in range.
			if (r.Sheltered && !r.NearFire)
			{
				pool.AddRange(NoFire);
			}

			// One per condition that's raising its hand, so a wet warrior by an empty
			// fireplace doesn't hear a reproach for a problem he doesn't have.
			if (r.Pieces.Exists(p => p.Verdict == Verdict.Unlit))
			{
				pool.AddRange(Unlit);
			}

			// A burning, fuel-limited fire with under ten minutes (600 s) left, the same threshold
			// AppendFires uses to color the time red.
			if (r.Fires.Exists(f => f.Burning && !f.Endless && f.SecondsLeft < 600f))
			{
				pool.AddRange(FireLow);
			}

			if (r.BetterSpot)
			{
				pool.AddRange(WrongSpot);
			}

			// Matched by exact reason text, so the Wet lines appear only while NotRestingBecause
			// carries this string word for word.
			if (r.NotRestingBecause.Contains("you're wet"))
			{
				pool.AddRange(Wet);
			}

			// And once a pile of pieces is all doing the same job and honestly adding
			// nothing between them, Odin says so rather than counting them.
			if (r.Pieces.FindAll(p => p.Verdict == Verdict.BeatenInGroup || p.Verdict == Verdict.Duplicate).Count >= 3)
			{
				pool.AddRange(Doubled);
			}

			// Every tier array has entries, so the pool is never empty. Example: _visit 1000 with
			// 8 Spartan lines plus 3 NoFire lines gives 1000 % 11 = 10, the third NoFire line. The
			// pool's size changes when conditions do, so the remark can change within a visit.
			return pool[_visit % pool.Count];
		}

		/// <summary>
		/// Being outdoors overrides the level; otherwise levels up to 2, 4, 7, 10, 14 and 18 select
		/// successive tiers, and anything above 18 is Valhalla. Level 11, for instance, lands in
		/// Lavish.
		/// </summary>
		private static string[] Tier(HearthReport r)
		{
			if (!r.Sheltered)
			{
				return Outdoors;
			}

			if (r.Level <= 2)
			{
				return JustARoof;
			}

			if (r.Level <= 4)
			{
				return Spartan;
			}

			if (r.Level <= 7)
			{
				return Modest;
			}

			if (r.Level <= 10)
			{
				return Comfortable;
			}

			if (r.Level <= 14)
			{
				return Lavish;
			}

			if (r.Level <= 18)
			{
				return Jarl;
			}

			return Valhalla;
		}

		internal static string Body(HearthReport r)
		{
			// Resets the shared builder; the sections below then append in the order they appear
			// on the board.
			Sb.Clear();
			if (Plugin.ShowFlavor.Value)
			{
				Sb.Append("<i><color=").Append(FlavorColor).Append('>').Append(Remark(r)).Append("</color></i>\n\n");
			}

			AppendStatus(r);

			if (Plugin.ShowBetterSpot.Value && r.BetterSpot)
			{
				AppendBetterSpot(r);
			}

			if (Plugin.ShowFires.Value)
			{
				AppendFires(r);
			}

			if (Plugin.ShowCounted.Value)
			{
				AppendCounted(r);
			}

			if (Plugin.ShowIgnored.Value)
			{
				AppendIgnored(r);
			}

			if (Plugin.ShowNextStep.Value)
			{
				AppendNextStep(r);
			}

			if (Plugin.ShowRoadToMax.Value)
			{
				AppendRoad(r);
			}

			// Sections end in newlines, and some add nothing at all, so trailing blank lines are
			// cut.
			return Sb.ToString().TrimEnd('\n');
		}

		private static void AppendStatus(HearthReport r)
		{
			Line("Sheltered", r.Sheltered ? Yes("yes") : No("no"));
			Line("Near a fire", r.NearFire ? Yes("yes") : No("no"));

			string wouldLast = r.RestedWouldLast > 0f ? Duration(r.RestedWouldLast) : null;
			// Resting but the rest delay hasn't elapsed yet: remaining seconds round up, e.g.
			// RestDelay 20 and RestingFor 12.3 leave 7.7, shown as 8 s.
			if (r.Resting && r.RestDelay > r.RestingFor && !r.Rested)
			{
				Line("Rested", $"resting, rested in <color={Value}>{Mathf.CeilToInt(r.RestDelay - r.RestingFor)} s</color>" + For(wouldLast));
			}
			else if (r.Rested)
			{
				// While already rested, either note the top-up or say what a rest here would give.
				string tail = r.Resting ? " (topping up)" : (wouldLast != null ? ", resting here gives " + wouldLast : "");
				Line("Rested", "<color=" + Value + ">" + Clock(r.RestedLeft) + "</color> left" + tail);
			}
			else if (r.Resting)
			{
				Line("Rested", Yes("resting") + For(wouldLast));
			}
			else
			{
				Line("Rested", No("no") + (wouldLast != null ? ", resting here gives <color=" + Value + ">" + wouldLast + "</color>" : ""));
			}

			// Reasons are only shown when the player isn't already resting.
			if (!r.Resting && r.NotRestingBecause.Count > 0)
			{
				Sb.Append("  <color=").Append(NoteColor).Append(">Can't rest: ").Append(string.Join(", ", r.NotRestingBecause)).Append("</color>\n");
			}

			// Shown only when the record beats the current level.
			if (r.PersonalBest > r.Level)
			{
				Line("Best ever", $"<color={Value}>{r.PersonalBest}</color>");
			}
		}

		/// <summary>
		/// Returns an empty string on null so callers can concatenate it unconditionally.
		/// </summary>
		private static string For(string wouldLast)
		{
			if (wouldLast == null)
			{
				return "";
			}

			return ", for <color=" + Value + ">" + wouldLast + "</color>";
		}

		private static void AppendCounted(HearthReport r)
		{
			var counted = r.Pieces.FindAll(p => p.Verdict == Verdict.Counted);
			// Outdoors nothing counts, so eligible pieces are only summed up as what a roof would
			// add.
			if (!r.Sheltered)
			{
				if (counted.Count > 0)
				{
					Sb.Append("\n<color=").Append(NoteColor).Append(">Under a roof, ").Append(Count(counted.Count, "piece")).Append(" here would count.</color>\n");
				}
				return;
			}

			Sb.Append("\nCounting <color=").Append(NoteColor).Append(">(base 1, shelter +1)</color>\n");
			if (counted.Count == 0)
			{
				Sb.Append("  <color=").Append(NoteColor).Append(">Nothing yet.</color>\n");
				return;
			}

			int listed = 0;
			foreach (var piece in counted)
			{
				// The post-increment compares the count before this piece. With MaxListed 5, five
				// pieces print, and the sixth triggers "...and N more" with N = counted.Count - 5;
				// with 0, only that summary line prints.
				if (listed++ == Plugin.MaxListed.Value)
				{
					Sb.Append("  <color=").Append(NoteColor).Append(">...and ").Append(counted.Count - Plugin.MaxListed.Value).Append(" more</color>\n");
					return;
				}

				Sb.Append("  <color=").Append(Value).Append(">+").Append(piece.Comfort).Append("</color>  ")
					.Append(Comfort.Localize(piece.Token)).Append(GroupTag(piece.Group)).Append('\n');
			}
		}

		private static void AppendIgnored(HearthReport r)
		{
			if (!r.Sheltered)
			{
				return;
			}

			// Same piece for the same reason is listed once, with a count.
			var order = new List<string>();
			// The key joins name and reason with a newline so the split below recovers both; the
			// separate order list keeps first-seen order for output.
			var counts = new Dictionary<string, int>();
			foreach (var piece in r.Pieces)
			{
				if (piece.Verdict == Verdict.Counted)
				{
					continue;
				}

				string name = Comfort.Localize(piece.Token);
				string reason;
				switch (piece.Verdict)
				{
					case Verdict.Duplicate:
						reason = "you've already got one";
						break;
					case Verdict.Unlit:
						reason = "not lit";
						break;
					default:
						// Covers BeatenInGroup and any other verdict that isn't Counted, naming
						// the winning piece when one is known.
						reason = piece.BeatenBy != null ? Comfort.Localize(piece.BeatenBy.Token) + " counts instead" : "beaten by a better one";
						break;
				}

				string key = name + "\n" + reason;
				if (counts.ContainsKey(key))
				{
					counts[key]++;
				}
				else
				{
					counts[key] = 1;
					order.Add(key);
				}
			}

			if (order.Count == 0)
			{
				return;
			}

			Sb.Append("\nNot counting\n");
			int listed = 0;
			foreach (string key in order)
			{
				// Here the overflow counts distinct name-and-reason lines, not pieces.
				if (listed++ == Plugin.MaxListed.Value)
				{
					Sb.Append("  <color=").Append(NoteColor).Append(">...and ").Append(order.Count - Plugin.MaxListed.Value).Append(" more</color>\n");
					return;
				}

				string[] parts = key.Split('\n');
				Sb.Append("  ").Append(parts[0]);
				if (counts[key] > 1)
				{
					Sb.Append(" x").Append(counts[key]);
				}
				Sb.Append(": <color=").Append(NoteColor).Append('>').Append(parts[1]).Append("</color>\n");
			}
		}

		private static void AppendNextStep(HearthReport r)
		{
			// Blank line separating this section from the one before it.
			Sb.Append('\n');
			if (!r.Sheltered)
			{
				Sb.Append("Next step: <color=").Append(Value).Append(">get under a roof</color>\n");
				// ShelteredLevel is the comfort this spot would reach with a roof.
				Sb.Append("  <color=").Append(NoteColor).Append(">Shelter is +1, and furniture only counts indoors. With a roof here: comfort ").Append(r.ShelteredLevel).Append(".</color>\n");
				return;
			}

			// With no suggestions, the wording depends on whether the search concluded nothing is
			// left to build, and whether it only looked at pieces the player knows.
			if (r.Suggestions.Count == 0)
			{
				string none;
				if (!r.NothingLeftToBuild)
				{
					none = "none found.";
				}
				else if (Plugin.KnownPiecesOnly.Value)
				{
					none = "nothing you know how to build would add comfort here. Unlock new pieces to go higher.";
				}
				else
				{
					none = "nothing in the game would add comfort here. You've done it.";
				}
				Sb.Append("Next step: <color=").Append(NoteColor).Append('>').Append(none).Append("</color>\n");
				return;
			}

			// The first suggestion is presented as the cheapest, so the list is expected to arrive
			// in that order.
			var next = r.Suggestions[0];
			Sb.Append("Cheapest next step: <color=").Append(Value).Append('>').Append(next.Name).Append("</color> <color=").Append(Good).Append(">+").Append(next.Gain).Append("</color>").Append(GroupTag(next.Group)).Append('\n');
			if (!next.Known)
			{
				Sb.Append("  <color=").Append(NoteColor).Append(">(not unlocked yet)</color>\n");
			}

			// Free building takes priority over listing materials.
			if (next.Free)
			{
				Sb.Append("  Costs: <color=").Append(Good).Append(">nothing (free building is on)</color>\n");
			}
			else if (next.Materials.Count > 0)
			{
				Sb.Append("  ");
				for (int i = 0; i < next.Materials.Count; i++)
				{
					if (i > 0)
					{
						Sb.Append(", ");
					}
					AppendMaterial(next.Materials[i]);
				}
				Sb.Append('\n');
			}

			if (next.ReadyToBuild)
			{
				Sb.Append("  <color=").Append(Good).Append(">You can build it right now.</color>\n");
			}
			else
			{
				// Collects the reasons it can't be built yet, e.g. Missing 3 and an out-of-range
				// workbench give "Needs 3 more materials and a workbench nearby."; the fallback
				// covers a not-ready state neither check explains.
				var needs = new List<string>();
				if (next.Missing > 0)
				{
					needs.Add($"{next.Missing} more material{(next.Missing == 1 ? "" : "s")}");
				}
				if (next.Station != null && !next.StationInRange)
				{
					needs.Add("a " + next.Station + " nearby");
				}
				if (needs.Count == 0)
				{
					needs.Add("something the game won't say");
				}
				Sb.Append("  <color=").Append(Bad).Append(">Needs ").Append(string.Join(" and ", needs)).Append(".</color>\n");
			}

			if (r.Suggestions.Count > 1)
			{
				Sb.Append("  <color=").Append(NoteColor).Append(">Or: ");
				for (int i = 1; i < r.Suggestions.Count; i++)
				{
					var other = r.Suggestions[i];
					if (i > 1)
					{
						Sb.Append(", ");
					}
					// Each alternative is tagged as ready, with how many materials it still lacks,
					// or with nothing.
					string state = other.ReadyToBuild ? " (ready)" : (other.Missing > 0 ? $" ({other.Missing} to fetch)" : "");
					Sb.Append(other.Name).Append(" +").Append(other.Gain).Append(state);
				}
				Sb.Append("</color>\n");
			}
		}

		private static void AppendMaterial(Material m)
		{
			// Shown as have/need, green when nothing is missing and red otherwise.
			Sb.Append(m.Name).Append(" <color=").Append(m.Missing == 0 ? Good : Bad).Append('>').Append(m.Have).Append('/').Append(m.Need).Append("</color>");
		}

		private static void AppendBetterSpot(HearthReport r)
		{
			// Horizontal distance only, height ignored: an offset of (3, y, 4) is 5 m. It is
			// rounded and shown as at least 1 m.
			float distance = new Vector2(r.SpotOffset.x, r.SpotOffset.z).magnitude;
			Sb.Append("Better spot: <color=").Append(Value).Append('>').Append(Mathf.Max(1, Mathf.RoundToInt(distance))).Append(" m ").Append(Direction(r.SpotOffset))
				.Append("</color>, comfort <color=").Append(Good).Append('>').Append(r.SpotLevel).Append("</color>\n");
		}

		private static void AppendFires(HearthReport r)
		{
			if (r.Fires.Count == 0)
			{
				return;
			}

			Sb.Append("\nFires\n");
			int listed = 0;
			foreach (var fire in r.Fires)
			{
				// The fire list stops silently at MaxListed, without a "more" line.
				if (listed++ == Plugin.MaxListed.Value)
				{
					return;
				}

				Sb.Append("  ").Append(fire.Name).Append(": ");
				if (fire.Endless)
				{
					Sb.Append("<color=").Append(Good).Append(">burns forever</color>");
				}
				else if (!fire.Burning || fire.SecondsLeft <= 0f)
				{
					Sb.Append("<color=").Append(Bad).Append(">out</color>").Append(fire.FuelName != null ? ", add " + fire.FuelName : "");
				}
				else
				{
					// Under ten minutes the time turns red, matching the low-fire remark.
					Sb.Append("<color=").Append(fire.SecondsLeft < 600f ? Bad : Value).Append('>').Append(Duration(fire.SecondsLeft)).Append("</color> left");
					if (fire.ToFill > 0 && fire.FuelName != null)
					{
						Sb.Append(" <color=").Append(NoteColor).Append(">(room for ").Append(fire.ToFill).Append(' ').Append(fire.FuelName).Append(")</color>");
					}
				}
				Sb.Append('\n');
			}
		}

		private static void AppendRoad(HearthReport r)
		{
			// The road needs a roof, as furniture only counts indoors.
			if (!r.Sheltered || r.Road.Count == 0)
			{
				return;
			}

			Sb.Append("\nRoad to comfort <color=").Append(Good).Append('>').Append(r.MaxLevel).Append("</color> <color=").Append(NoteColor).Append(">(")
				.Append(Count(r.Road.Count, "piece")).Append(", cheapest first)</color>\n  ");
			for (int i = 0; i < r.Road.Count; i++)
			{
				if (i > 0)
				{
					Sb.Append(", ");
				}
				Sb.Append(r.Road[i].Name);
			}
			Sb.Append('\n');

			if (r.RoadMaterials.Count == 0)
			{
				return;
			}

			Sb.Append("  All told: ");
			// At most six materials are listed, then a count of the rest.
			for (int i = 0; i < r.RoadMaterials.Count && i < 6; i++)
			{
				if (i > 0)
				{
					Sb.Append(", ");
				}
				AppendMaterial(r.RoadMaterials[i]);
			}
			if (r.RoadMaterials.Count > 6)
			{
				Sb.Append(" <color=").Append(NoteColor).Append(">and ").Append(r.RoadMaterials.Count - 6).Append(" more</color>");
			}
			Sb.Append('\n');
		}

		/// <summary>Where an offset lies relative to the way the camera faces, in words.</summary>
		private static string Direction(Vector3 offset)
		{
			Camera camera = Utils.GetMainCamera();
			// Falls back to world forward when there is no main camera.
			Vector3 forward = camera != null ? camera.transform.forward : Vector3.forward;
			// The angle runs from the offset to the camera's forward, so an offset to the right
			// comes out positive: forward (0,1) with offset (1,0) gives +90, 90 / 45 = 2, "to your
			// right". Repeat maps into 0 to 360; -10 becomes 350, which rounds to 8, and % 8 wraps
			// it back to "ahead".
			float angle = Vector2.SignedAngle(new Vector2(offset.x, offset.z), new Vector2(forward.x, forward.z));
			return Directions[Mathf.RoundToInt(Mathf.Repeat(angle, 360f) / 45f) % 8];
		}

		private static void Line(string label, string value)
		{
			Sb.Append(label).Append(": ").Append(value).Append('\n');
		}

		private static string Yes(string s) { return "<color=" + Good + ">" + s + "</color>"; }

		private static string No(string s) { return "<color=" + Bad + ">" + s + "</color>"; }

		private static string GroupTag(Piece.ComfortGroup group)
		{
			if (group == Piece.ComfortGroup.None)
			{
				return "";
			}

			// Non-empty groups become a dimmed lowercase tag such as "(chair)".
			return " <color=" + NoteColor + ">(" + group.ToString().ToLowerInvariant() + ")</color>";
		}

		private static string Count(int n, string noun)
		{
			// Plain English plural by appending "s".
			return n == 1 ? "1 " + noun : $"{n} {noun}s";
		}

		internal static string Duration(float seconds)
		{
			// Rounds to the nearest minute, minimum 1: 20 s shows as 1 min, and 5460 s becomes 91
			// minutes, "1 h 31 min".
			int minutes = Mathf.Max(1, Mathf.RoundToInt(seconds / 60f));
			if (minutes >= 60)
			{
				return $"{minutes / 60} h {minutes % 60} min";
			}

			return $"{minutes} min";
		}

		private static string Clock(float seconds)
		{
			// Rounds up and clamps at zero, as minutes:seconds: 125.2 s becomes 126, "2:06".
			int total = Mathf.Max(0, Mathf.CeilToInt(seconds));
			return $"{total / 60}:{total % 60:00}";
		}

		/// <summary>
		/// Shared by every Append helper; Body clears it once per build.
		/// </summary>
		private static readonly StringBuilder Sb = new StringBuilder();

		/// <summary>
		/// Tier pools, selected by Tier from shelter and comfort level.
		/// </summary>
		private static readonly string[] Outdoors =
		{
			"No roof, no walls, no comfort. Odin has slept in worse. Not much worse.",
			"The sky is a fine ceiling until it rains. Build a roof.",
			"You're camping. Odin calls that 'being lost on purpose'.",
			"Furniture doesn't count out here. The trees don't care how nice your chair is.",
			"Stars overhead, wolves nearby. Get inside, little warrior.",
			"A fire with no roof is just a beacon for trolls.",
			"Even a Greydwarf has a better hut than this.",
			"Comfort 1. The ground thanks you for your company.",
		};

		private static readonly string[] JustARoof =
		{
			"A roof. That's a start. A cold, bare, echoing start.",
			"Four walls and nothing in them. Very Norse. Very sad.",
			"You've built a box. Now put something in it.",
			"Sheltered, yes. Comfortable? Odin has seen cosier caves.",
			"The rain stays out. So does any joy. Add a fire.",
			"Even the draugr decorate. Badly, but they try.",
		};

		private static readonly string[] Spartan =
		{
			"A bench and a fire. Spartan. Odin approves, grudgingly.",
			"Bed, fire, roof. Everything a Viking needs and nothing he wants.",
			"It'll do. It won't impress anyone, but it'll do.",
			"Simple. Honest. A little draughty. Like Thor's jokes.",
			"Odin once slept like this for nine nights. He was hanging from a tree at the time.",
			"Enough to rest, not enough to boast about.",
			"A warrior's den. Smells of smoke and wet boots.",
			"You've got the basics. Now try owning a chair.",
		};

		private static readonly string[] Modest =
		{
			"Getting homely. Someone's been to the workbench.",
			"A proper hut. Odin would stop by for a mead.",
			"Cosy enough that the trolls might be jealous.",
			"Not a hall, but a home. The difference is a table and a bit of effort.",
			"Warm fire, soft bed, something to sit on. Civilisation, nearly.",
			"Huginn says it's nice. Muninn says the rug's crooked.",
			"Good enough for a long rest and a short boast.",
			"The kind of place you come back to on purpose.",
		};

		private static readonly string[] Comfortable =
		{
			"Now this is a longhouse. Pull up a stool and stay a while.",
			"Comfortable. Dangerously comfortable. Don't forget there's a boss to kill.",
			"Your neighbours, if you had any, would be envious.",
			"A real hearth. Odin could get used to this.",
			"Rugs, banners, a proper table. Someone's been busy.",
			"The mead tastes better here. Odin has checked. Several times.",
			"Fit for a chieftain. A small, muddy chieftain.",
			"Rest here and you'll fight like you've had a holiday.",
		};

		private static readonly string[] Lavish =
		{
			"Lavish. Odin hasn't seen this much furniture since Frigg's last renovation.",
			"This is a hall worth singing about. Badly, after mead.",
			"Thrones, trophies, banners. You're one goat away from a palace.",
			"The skalds will mention this place. Probably the rugs.",
			"If the Elder saw this he'd ask for a room.",
			"Comfort enough to make a berserker nap.",
			"You've out-decorated half of Asgard. The other half is Freyja's.",
		};

		private static readonly string[] Jarl =
		{
			"A hall fit for a jarl. Odin may move in. He won't help with the dishes.",
			"This is a mead hall. All it needs is a feast and a fight.",
			"The Valkyries have started asking for directions.",
			"So much comfort the fire's taking a rest too.",
			"Even Loki would wipe his feet before coming in here.",
			"Odin's own chair is less comfortable. Don't tell him.",
		};

		private static readonly string[] Valhalla =
		{
			"Valhalla called. It wants its furniture back.",
			"There is nothing left to sit on that you haven't sat on.",
			"Odin's hall has a rival. He's pretending not to mind.",
			"Peak comfort. Any cosier and you'd never leave to fight again.",
			"The skalds have run out of words. So has Odin. Nearly.",
			"This isn't a house, it's an argument for staying home.",
		};

		/// <summary>
		/// Condition pools, added on top of the tier pool by Remark while their condition holds.
		/// </summary>
		private static readonly string[] NoFire =
		{
			"No fire? No rest. Even Odin needs his feet warm.",
			"A hearth without a fire is just a room with ambitions.",
			"Light something. Not the furniture.",
		};
		private static readonly string[] Unlit =
		{
			"That fire's out. Comfort doesn't come from cold ashes.",
			"Feed the fire. It counts for nothing when it's dark.",
		};
		private static readonly string[] FireLow =
		{
			"The fire's getting hungry. So is Odin, but the fire comes first.",
			"Embers don't count. Throw on a log before it's too late.",
		};
		private static readonly string[] WrongSpot =
		{
			"You're standing in the draughty bit. Shuffle over.",
			"Wrong corner. The comfy part of the room is right there.",
		};
		private static readonly string[] Wet =
		{
			"You're dripping on the rugs. Dry off by the fire first.",
			"Wet warriors don't rest. They sulk.",
		};
		private static readonly string[] Doubled =
		{
			"Two of the same thing doesn't make twice the comfort. Odin has two ravens and still only one opinion.",
			"The game only counts the best of each kind. The rest is just clutter.",
		};

		/// <summary>
		/// Clockwise from ahead in 45-degree steps, indexed by Direction's rounded angle.
		/// </summary>
		private static readonly string[] Directions =
		{
			"ahead",
			"ahead, to your right",
			"to your right",
			"behind you, to the right",
			"behind you",
			"behind you, to the left",
			"to your left",
			"ahead, to your left",
		};
	}
}
