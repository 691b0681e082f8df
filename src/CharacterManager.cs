/*
 * Lazily created singleton that loads every Character prefab under Resources/Characters on Awake
 * and instantiates them by exact prefab name.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterManager : MonoBehaviour
{
    private const string CharacterPath = "Characters";

    private static CharacterManager _instance;

    public static CharacterManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameObject("CharacterManager").AddComponent<CharacterManager>();
            }

            return _instance;
        }
    }

    private List<Character> _characterPrefabs = new List<Character>();

    private void Awake()
    {
        LoadCharacters();
    }

    private void OnDestroy()
    {
        _instance = null;
    }

    public Character LoadCharacter(string characterName)
    {
        for(int i = 0; i < _characterPrefabs.Count; i++)
        {
            if(_characterPrefabs[i].name == characterName)
            {
                // Each call makes a new instance; the prefab list is not changed after loading.
                return Instantiate(_characterPrefabs[i]);
            }
        }

        // An unknown name logs an error and yields null, which AddFollowingCharacter handles by
        // adding nothing.
        Debug.LogError("Character '" + characterName + "' is missing");

        return null;
    }

    private void LoadCharacters()
    {
        _characterPrefabs.Clear();
        _characterPrefabs.AddRange(Resources.LoadAll<Character>(CharacterPath));
    }
}
