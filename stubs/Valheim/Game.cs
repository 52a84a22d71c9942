// Stand-in for the game's Game and PlayerProfile (not the real game): Game spawns the local player from the "Player"
// prefab, loads it from the profile and calls OnSpawned; SavePlayerProfile keeps the player's save in the profile, so
// the next SpawnPlayer brings it back as joining a world does.
using UnityEngine;

public partial class PlayerProfile
{
    private static readonly System.Random s_random = new System.Random();

    public long m_playerID;
    public string m_playerName;
    public byte[] m_playerData;

    public PlayerProfile(string name = "Viking")
    {
        m_playerName = name;
        m_playerID = 1L + (long)(s_random.NextDouble() * (long.MaxValue / 2));
    }

    public void SavePlayerData(Player player)
    {
        if (player == null) return;
        var pkg = new ZPackage();
        player.Save(pkg);
        m_playerData = pkg.GetArray();
    }

    public void LoadPlayerData(Player player)
    {
        player.SetPlayerID(m_playerID, m_playerName);
        if (m_playerData != null) player.Load(new ZPackage(m_playerData));
    }
}

public partial class Game : MonoBehaviour
{
    public static Game instance;

    public GameObject m_playerPrefab;
    public PlayerProfile m_playerProfile;
    public bool m_firstSpawn = true;

    public void Awake()
    {
        instance = this;
        if (m_playerProfile == null) m_playerProfile = new PlayerProfile();
    }

    public void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public Player SpawnPlayer(Vector3 spawnPoint)
    {
        GameObject prefab = m_playerPrefab != null ? m_playerPrefab : ZNetScene.instance != null ? ZNetScene.instance.GetPrefab("Player") : null;
        if (prefab == null) { Debug.LogError("Game: no player prefab"); return null; }
        GameObject go = Instantiate(prefab, spawnPoint, Quaternion.identity);
        Player player = go.GetComponent<Player>();
        Player.m_localPlayer = player;
        m_playerProfile.LoadPlayerData(player);
        player.OnSpawned(m_firstSpawn);
        m_firstSpawn = false;
        return player;
    }

    public void SavePlayerProfile(bool setLogoutPoint)
    {
        if (Player.m_localPlayer != null) m_playerProfile.SavePlayerData(Player.m_localPlayer);
    }

    // Saves the local player and removes it, as leaving the world does.
    public void Logout()
    {
        Player player = Player.m_localPlayer;
        if (player == null) return;
        SavePlayerProfile(true);
        if (ZNetScene.instance != null) ZNetScene.instance.Destroy(player.gameObject);
        else Destroy(player.gameObject);
    }
}
