/*
 * Sorts NPC object ids into behaviour groups by their offset from a fixed base id, answering
 * checks such as whether an NPC reacts to water, can be trampled, can go mad or counts as
 * polluted. Some checks combine others: SprayCanAnger needs both BehavesToWater and CanGoMad.
 */
namespace SMSO.Net
{
	public static class NpcTypePolicy
	{
		public const uint ObjectIdBase = 67108865;
		public const uint Board0 = ObjectIdBase + 27;
		public const uint Board1 = ObjectIdBase + 28;

		public const uint RaccoonDog = ObjectIdBase + 24;

		public static bool IsBoard(uint id) => id == Board0 || id == Board1;

		/// <summary>
		/// Covers offsets 0 through 26, everything below the first board.
		/// </summary>
		public static bool IsInteractNpc(uint id)
			=> id >= ObjectIdBase && id < Board0;

		public static bool IsNormalMonteM(uint id)
			=> id >= ObjectIdBase && id < (ObjectIdBase + 5);

		public static bool IsNormalMonteW(uint id)
			=> id >= (ObjectIdBase + 9) && id < (ObjectIdBase + 12);

		public static bool IsSpecialMonteM(uint id)
			=> id >= (ObjectIdBase + 5) && id < (ObjectIdBase + 9);

		public static bool IsSpecialMonteW(uint id)
			=> id == (ObjectIdBase + 12);

		public static bool IsMonte(uint id)
			=> IsNormalMonteM(id) || IsNormalMonteW(id)
			|| IsSpecialMonteM(id) || IsSpecialMonteW(id);

		public static bool IsJellyfishMare(uint id)
			=> id == (ObjectIdBase + 14) || id == (ObjectIdBase + 19);

		public static bool BehavesToWater(uint id)
		{
			switch (id) {
				case (ObjectIdBase + 6):
				case (ObjectIdBase + 7):
				case (ObjectIdBase + 14):
				case (ObjectIdBase + 19):
				case Board0:
				case Board1:
					return false;
			}
			return IsInteractNpc(id);
		}

		public static bool CanBeTrampled(uint id)
		{
			// Checked first because offsets 14 and 19 lie inside the ranges tested below, so the
			// overall result is true for offsets 0–13, 15–18 and 20–22.
			if (IsJellyfishMare(id)) {
				return false;
			}

			if (IsMonte(id)) {
				return true;
			}

			if (id == (ObjectIdBase + 13) || id == (ObjectIdBase + 18)) {
				return true;
			}

			if (id >= (ObjectIdBase + 14) && id < (ObjectIdBase + 18)) {
				return true;
			}

			if (id >= (ObjectIdBase + 19) && id < (ObjectIdBase + 21)) {
				return true;
			}

			if (id >= (ObjectIdBase + 21) && id < (ObjectIdBase + 23)) {
				return true;
			}

			return false;
		}

		public static bool CanGoMad(uint id)
		{
			if (IsNormalMonteM(id) || IsNormalMonteW(id)) {
				return true;
			}

			// In an unchecked context the uint subtraction wraps for ids below base+5, so this
			// accepts only offsets 5 and 6; base+4 gives uint.MaxValue and fails.
			return (id - ObjectIdBase - 5) <= 1
				|| id == ObjectIdBase + 12;
		}

		public static bool SprayCanAnger(uint id)
			=> BehavesToWater(id) && CanGoMad(id);

		public static bool IsPollutionNpc(uint id)
		{
			switch (id) {
				case ObjectIdBase:
				case (ObjectIdBase + 1):
				case (ObjectIdBase + 3):
				case (ObjectIdBase + 9):
				case (ObjectIdBase + 10):
				case (ObjectIdBase + 13):
				case (ObjectIdBase + 18):
				case (ObjectIdBase + 21):
					return true;
			}

			return false;
		}

		/// <summary>
		/// Only offsets 0, 1, 3, 9 and 10 pass both tests.
		/// </summary>
		public static bool IsPollutionRescueMonte(uint id)
			=> IsPollutionNpc(id) && (IsNormalMonteM(id) || IsNormalMonteW(id));

		public static bool IsRaccoonDog(uint id) => id == RaccoonDog;

		public static bool IgnoresRemoteCrowdReact(uint id) => IsRaccoonDog(id);
	}
}
