/*
 * Builds sample data for a two-sided feud record. PopulateTest fills the alliance side and the
 * opponent side from the player's alliance with random win, injury and cleared-team counts, then
 * fills each side's member list. Both sides point at the same alliance data, and the opponent is
 * told apart only by the isOpponent flag and the "Evil " name prefix. PopulateSide must run for a
 * side before PopulateMembersTest, because members are stored only on a side that already exists.
 */
using System;

public class FactionFeudHistory
{
    private Side AllianceSide;
    private Side OpponentSide;

    public DateTime endTime { get; private set; }

    public FactionFeudHistory()
    {
    }

    public void PopulateTest()
    {
        AllianceData data = AllianceManager.Instance.PlayerAlliance;

        // Unity's integer Random.Range excludes its upper bound, so each count falls between 5 and
        // 19.
        PopulateSide(data, UnityEngine.Random.Range(5, 20), UnityEngine.Random.Range(5, 20), UnityEngine.Random.Range(5, 20), false);
        PopulateSide(data, UnityEngine.Random.Range(5, 20), UnityEngine.Random.Range(5, 20), UnityEngine.Random.Range(5, 20), true);

        PopulateMembersTest(false);
        PopulateMembersTest(true);
    }

    public void PopulateMembersTest(bool isOpponent)
    {
        AllianceData data = AllianceManager.Instance.PlayerAlliance;
        var idlist = data.MemberIds;

        // The array is sized by MemberCount and the loop indexes MemberIds, so MemberIds must hold
        // at least MemberCount ids.
        Member[] members = new Member[data.MemberCount];

        for (int i = 0; i < data.MemberCount; i++)
        {
            AllianceUserData user = AllianceManager.Instance.GetAllianceUserData(data.MemberIds[i]);
            Member m = new Member();
            m.playerName = user.Name;
            if (isOpponent)
            {
                m.playerName = "Evil " + m.playerName;
            }
            m.teamTalent = UnityEngine.Random.Range(100, 3000);
            m.wrestlerCount = UnityEngine.Random.Range(1, 12);
            m.wrestlerInjuredCount = UnityEngine.Random.Range(1, m.wrestlerCount);
            m.wrestlerCount = UnityEngine.Random.Range(10, 200);
            members[i] = m;
        }

        // If the matching side was never created, the generated array is dropped without error.
        if (!isOpponent && AllianceSide != null)
        {
            AllianceSide.members = members;
        }
        else if (isOpponent && OpponentSide != null)
        {
            OpponentSide.members = members;
        }
    }
    public void PopulateSide(AllianceData aData, int wCount, int iCount, int tCleared, bool isOpponent)
    {
        if (!isOpponent)
        {
            // A side is created on first use and then reused, so a second call overwrites the
            // counts but keeps members and scoreWon.
            if (AllianceSide == null)
                AllianceSide = new Side();

            AllianceSide.allianceData = aData;
            AllianceSide.winCount = wCount;
            AllianceSide.injureCount = iCount;
            AllianceSide.teamsCleared = tCleared;
        }
        else
        {
            if (OpponentSide == null)
                OpponentSide = new Side();

            OpponentSide.allianceData = aData;
            OpponentSide.winCount = wCount;
            OpponentSide.injureCount = iCount;
            OpponentSide.teamsCleared = tCleared;
        }
    }

    public class Side
    {
        public AllianceData allianceData;
        public int winCount = 0;
        public int injureCount = 0;
        public int teamsCleared = 0;
        public int scoreWon = 0;
        public Member[] members;
    }
    public struct Member
    {
        public string playerName;
        public int teamTalent;
        public int wrestlerCount;
        public int wrestlerInjuredCount;
        public int scoreWon;
    }
}
