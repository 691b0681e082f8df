/*
 * Lines up the Dom character and randomly chosen followers behind one anchor. Followers are loaded
 * by name through CharacterManager, parented to the anchor and repositioned after each change;
 * Initialize destroys every follower but keeps Dom.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterController : MonoBehaviour
{
    [SerializeField]
    private Character _dom;

    [SerializeField]
    private Transform _charactersAnchor;

    [SerializeField]
    private float _characterOffset = 100.0f;

    private List<Character> _characters = new List<Character>();

    public Character Dom
    {
        get
        {
            return _dom;
        }
    }

    public void Initialize()
    {
        for (int i = 0; i < _characters.Count; i ++)
        {
            Destroy(_characters[i].gameObject);
        }
        _characters.Clear();

        RefreshCharacterPositions();
    }

    public Character AddFollowingCharacter(List<string> charactersPool)
    {
        if (charactersPool.Count > 0)
        {
            // The integer Random.Range excludes its upper bound, so every index is valid.
            string charName = charactersPool[Random.Range(0, charactersPool.Count)];

            Character character = CharacterManager.Instance.LoadCharacter(charName);

            if(character != null)
            {
                character.transform.SetParent(_charactersAnchor, false);
                _characters.Add(character);
            }

            RefreshCharacterPositions();

            return character;
        }

        return null;
    }

    private void RefreshCharacterPositions()
    {
        int posIndex = 0;

        if (_dom != null)
        {
            _dom.transform.position = _charactersAnchor.position;
            posIndex += 1;
        }

        // The newest follower stands nearest: with Dom present, offset 100 and three followers,
        // Dom is at the anchor, follower 2 at -100 on x, follower 1 at -200 and follower 0 at
        // -300.
        for (int i = (_characters.Count - 1); i >= 0; i--)
        {
            _characters[i].transform.position = _charactersAnchor.position + (new Vector3(-_characterOffset * posIndex,0.0f,0.0f));
            posIndex += 1;
        }
    }
}
