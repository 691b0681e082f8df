// The engine's part for the game: registers the Resources assets and builds the scene in code, with
// blank art and named placeholder clips, as Unity would load them, then runs frames and turns the
// player's commands into taps, clicks and keys.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static CardData.eStats;

namespace Example
{
    /// <summary>
    /// Holds the components that the commands press and Show reads; Build fills every one of these
    /// fields before returning.
    /// </summary>
    public class Scene
    {
        /// <summary>
        /// One frame is a sixtieth of a second, so Wait(1) runs 60 frames.
        /// </summary>
        public const float FrameTime = 1.0f / 60.0f;

        public GameObject Root;
        public AutoSkipPopup Studio;
        public GameOverPopup Title;
        public TextMeshProUGUI TitlePhaseText;
        public BriefPopup Brief;
        public TextMeshProUGUI PhaseLabel;
        public Button BeginButton;
        public GaugeController GaugeController;
        public List<Gauge> Gauges = new List<Gauge>();
        public CharacterController Characters;
        public Transform CharactersAnchor;
        public NumberUIController Numbers;
        public JourneyController Journey;
        public List<DropZone> Zones = new List<DropZone>();
        public HandController Hand;
        public List<HandCardAnchor> Anchors = new List<HandCardAnchor>();

        /// <summary>
        /// Unloads what was there, registers the assets and builds the scene under a root that is not
        /// active yet; Start wakes it.
        /// </summary>
        public static Scene Build()
        {
            // Reset destroys every root object and clears the registered assets and the quit flag,
            // so a second Build starts without the previous scene, stale Resources entries or an
            // earlier quit.
            Engine.Reset();
            // Assets come first: the number prefab is loaded from Resources below, and the count
            // of starting cards decides which zones start open.
            List<Card> startingCards = RegisterAssets();

            Scene s = new Scene();
            s.Root = new GameObject("GameScene");
            // While the root is inactive, AddComponent wakes nothing beneath it, so no Awake runs
            // before Set has filled its fields; Start activates the root once everything is wired.
            s.Root.SetActive(false);
            GameObject view = Child(s.Root, "GameSceneView");
            // The camera's x of 4 is the midpoint of the zones, which stand at x 0, 2, 4, 6 and 8.
            GameObject camera = Child(s.Root, "Camera", 4, 0);

            s.Studio = Set(Child(s.Root, "StudioPopup").AddComponent<AutoSkipPopup>(), "_minimumTime", 1.0f, "_maximumTime", 3.0f);
            GameObject title = Child(s.Root, "TitlePopup");
            s.TitlePhaseText = Child(title, "PhaseText").AddComponent<TextMeshProUGUI>();
            Child(title, "Fade").AddComponent<Animator>();
            s.Title = Set(title.AddComponent<GameOverPopup>(), "_phaseIndexText", s.TitlePhaseText);
            s.Brief = Child(s.Root, "BriefPopup").AddComponent<BriefPopup>();
            s.PhaseLabel = Child(s.Root, "PhaseLabel").AddComponent<TextMeshProUGUI>();

            GameObject button = Child(s.Root, "BeginPhaseButton");
            s.BeginButton = button.AddComponent<Button>();
            // The journey receives this ButtonUI, while BeginButton is kept so that Begin and Show
            // can read its interactable flag.
            ButtonUI buttonUI = Set(button.AddComponent<ButtonUI>(), "_text", Child(button, "Text").AddComponent<TextMeshProUGUI>());

            GameObject gauges = Child(s.Root, "Gauges");
            // There is one gauge per stat, named after it and starting full at 100 of 100; Show
            // prints the fillAmount of the Image given as _progression.
            foreach (CardData.eStats stats in new[] { Hunger, Sanity })
            {
                GameObject gauge = Child(gauges, stats.ToString());
                s.Gauges.Add(Set(gauge.AddComponent<Gauge>(), "_stats", stats, "_initialValue", 100.0f, "_maxValue", 100.0f, "_progression", gauge.AddComponent<Image>()));
            }
            s.GaugeController = gauges.AddComponent<GaugeController>();

            GameObject characters = Child(s.Root, "Characters");
            // Dom is built inside the scene rather than registered as an asset, and gets an empty
            // bonus list.
            Character dom = MakeCharacter(Child(characters, "Dom"));
            s.CharactersAnchor = Child(characters, "Anchor", -2, 3).transform;
            s.Characters = Set(characters.AddComponent<CharacterController>(), "_dom", dom, "_charactersAnchor", s.CharactersAnchor, "_characterOffset", 1.5f);

            // Loads the NumberUI that RegisterAssets put on UI/Number; an unregistered path would
            // give null.
            s.Numbers = Set(Child(s.Root, "Numbers").AddComponent<NumberUIController>(), "_numberPrefab", Resources.Load<NumberUI>("UI/Number"));

            GameObject journey = Child(s.Root, "Journey");
            // Availability is i >= startingCards.Count, and there are three starting cards, so
            // zones 0 to 2 start unavailable (one per starting card) and zones 3 and 4 start open.
            for (int i = 0; i < 5; i++)
            {
                s.Zones.Add(Set(Child(journey, "Zone" + i, 2 * i, 1).AddComponent<DropZone>(), "_isAvailable", i >= startingCards.Count));
            }
            // The journey gets its own copy of the zone list, so whatever it does to that list
            // leaves the indices used by TapZone and Show unchanged.
            s.Journey = Set(journey.AddComponent<JourneyController>(), "_dropZones", new List<DropZone>(s.Zones), "_beginCardPrefabs", startingCards,
                "_gaugeController", s.GaugeController, "_characterController", s.Characters, "_numberUIController", s.Numbers,
                "_beginPhaseButton", buttonUI, "m_LaughClips", new[] { Clip("Laugh1"), Clip("Laugh2") });

            GameObject hand = Child(s.Root, "Hand");
            // Four hand anchors stand at x 1, 3, 5 and 7, y -3; HandCard looks for cards among
            // their children.
            for (int i = 0; i < 4; i++)
            {
                s.Anchors.Add(Child(hand, "Anchor" + i, 1 + 2 * i, -3).AddComponent<HandCardAnchor>());
            }
            s.Hand = Set(hand.AddComponent<HandController>(), "_journeyController", s.Journey, "m_Camera", camera.transform,
                "m_CardSelectClips", new[] { Clip("CardSelect1"), Clip("CardSelect2") }, "m_CardDropStartClip", Clip("CardDropStart"),
                "m_CardDropEndClip", Clip("CardDropEnd"), "m_AddCardsClip", Clip("AddCards"));

            Set(view.AddComponent<GameSceneView>(), "_gameOverPopup", s.Title, "_talritorsPopup", s.Studio, "_briefPopup", s.Brief,
                "_handController", s.Hand, "_gaugeController", s.GaugeController, "_phaseIndexText", s.PhaseLabel, "m_Theme", Clip("Theme"));
            return s;
        }

        /// <summary>Wakes the scene and runs its first frame.</summary>
        public void Start()
        {
            // Activating the root wakes behaviours object by object: each object's components in
            // the order they were added, then its children. The frame that follows runs each Start
            // and then Update.
            Root.SetActive(true);
            Engine.Frame(FrameTime);
        }

        public void Wait(float seconds)
        {
            // Runs Math.Round(seconds / FrameTime) frames, so 0.5 gives 30 and 0.01 gives 1 (0.6
            // rounded). Zero or a negative time runs none, and the loop ends early once the game
            // asks to quit.
            for (int i = 0; i < Math.Round(seconds / FrameTime) && !Engine.QuitCalled; i++)
            {
                Engine.Frame(FrameTime);
            }
        }

        /// <summary>The studio popup's skip button.</summary>
        public void Skip()
        {
            // Only an open popup takes the skip; otherwise the command does nothing.
            if (Studio.gameObject.activeSelf)
            {
                Studio.UI_Skip();
            }
        }

        /// <summary>The play-again button of whichever popup is open.</summary>
        public void Play()
        {
            // If both popups are open, only the title popup's button is pressed.
            if (Title.gameObject.activeSelf)
            {
                Title.UI_OnPlayAgain();
            }
            else if (Brief.gameObject.activeSelf)
            {
                Brief.UI_OnPlayAgain();
            }
        }

        public void TapCard(int anchor)
        {
            // An anchor with no tappable card does nothing; an index outside 0 to 3 throws from
            // the Anchors list.
            HandCard(anchor)?.OnMouseUpAsButton();
        }

        public void TapZone(int zone)
        {
            // The tap reaches the zone whether or not it is open; an index outside 0 to 4 throws.
            Zones[zone].OnMouseUpAsButton();
        }

        /// <summary>The begin-phase button, wired to UI_BeginPhase as in the scene; a greyed button takes no click.</summary>
        public void Begin()
        {
            if (BeginButton.interactable)
            {
                Journey.UI_BeginPhase();
            }
        }

        public void Escape()
        {
            // The key is only queued. The next frame moves it into the keys held down, so
            // Input.GetKeyDown sees it for that one frame, and it is cleared at that frame's end.
            Engine.PressKey(KeyCode.Escape);
            Engine.Frame(FrameTime);
        }

        /// <summary>The card that the hand holds on the anchor: a card flying away from it is no longer tapped by the hand.</summary>
        public Card HandCard(int anchor)
        {
            // Only direct children of the anchor are searched, in order; the first with a Card
            // whose _onTap is set wins, and with none the result is null.
            return Children(Anchors[anchor].transform).Select(child => child.GetComponent<Card>()).FirstOrDefault(card => card != null && card._onTap != null);
        }

        /// <summary>The card that stands on the zone, as the screen shows it.</summary>
        public Card ZoneCard(int zone)
        {
            // Matches by world position within 0.5 on x and y rather than by parent, so a card on
            // a zone is found wherever it sits under the journey. Zones stand 2 apart, so a card
            // matches at most one zone; inactive cards are skipped, and the first match wins.
            Vector3 position = Zones[zone].transform.position;
            return Journey.GetComponentsInChildren<Card>().FirstOrDefault(card =>
                Math.Abs(card.transform.position.x - position.x) < 0.5f && Math.Abs(card.transform.position.y - position.y) < 0.5f);
        }

        public string Show()
        {
            StringBuilder screen = new StringBuilder();
            if (Studio.gameObject.activeSelf)
            {
                screen.AppendLine("[Studio popup: skip]");
            }
            if (Title.gameObject.activeSelf)
            {
                screen.AppendLine($"[Title screen \"{TitlePhaseText.text}\": play]");
            }
            if (Brief.gameObject.activeSelf)
            {
                screen.AppendLine("[Briefing: play]");
            }
            screen.AppendLine(PhaseLabel.text);
            // The fill is scaled by 100 and printed with one decimal, so a fillAmount of 0.425
            // prints as Hunger 42.5%.
            screen.AppendLine(string.Join("  ", Gauges.Select(g => $"{g.Stats} {100 * g.GetComponent<Image>().fillAmount:0.0}%")));
            screen.AppendLine("Begin button: " + (BeginButton.interactable ? "ready" : "greyed"));
            for (int i = 0; i < Anchors.Count; i++)
            {
                Card card = HandCard(i);
                // A hand card is marked lifted when its local y is above 0, that is, above its
                // anchor.
                screen.AppendLine($"Hand {i}: {Describe(card)}{(card != null && card.transform.localPosition.y > 0 ? " (lifted)" : "")}");
            }
            for (int i = 0; i < Zones.Count; i++)
            {
                // (open) shows the zone's IsAvailable flag; an empty zone prints -.
                screen.AppendLine($"Zone {i}{(Zones[i].IsAvailable ? " (open)" : "")}: {Describe(ZoneCard(i))}");
            }

            return screen.ToString();
        }

        /// <summary>The card's elements, consumed ones marked with *, and the characters on it.</summary>
        public static string Describe(Card card)
        {
            if (card == null)
            {
                return "-";
            }

            // Characters are the card's active descendants, with the (Clone) that Instantiate adds
            // to a copy's name removed, so a copied Cat prints as [Cat].
            IEnumerable<string> characters = card.GetComponentsInChildren<Character>().Select(c => "[" + c.name.Replace("(Clone)", "") + "]");
            // Elements come first, then characters, all separated by spaces: a card with Fire
            // consumed, Water and one Cat prints Fire* Water [Cat].
            return string.Join(" ", card.Elements.Select(e => e.Element + (e.Consumed ? "*" : "")).Concat(characters));
        }

        /// <summary>Fills fields as Unity's inspector does, private [SerializeField] ones included.</summary>
        public static T Set<T>(T target, params object[] namesAndValues)
        {
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                FieldInfo field = null;
                // Walks up the base types because GetField does not return private fields declared
                // in a base class; a name that no type declares runs past object and throws a
                // NullReferenceException.
                for (Type t = target.GetType(); field == null; t = t.BaseType)
                {
                    field = t.GetField((string)namesAndValues[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                }

                field.SetValue(target, namesAndValues[i + 1]);
            }

            return target;
        }

        /// <summary>The Resources assets; returns the starting cards of the journey's fixed zones.</summary>
        private static List<Card> RegisterAssets()
        {
            List<CardElement> elements = new List<CardElement>();
            List<CardData.CardElementCost> costs = new List<CardData.CardElementCost>();
            List<CardData.CardElementSequence> sequences = new List<CardData.CardElementSequence>();
            // Each element gets an asset under Elements/ and a cost of -3 to one stat: Hunger for
            // Fire and Earth, Sanity for Water and Air. It also gets two sequences on that stat:
            // Amount 2 gives +10 with a Cat, Amount 3 gives +20 with a Cat and an Owl.
            foreach (eElement element in Enum.GetValues(typeof(eElement)))
            {
                elements.Add(MakeElement(Asset("Elements/" + element), element));
                CardData.eStats stats = element == eElement.Fire || element == eElement.Earth ? Hunger : Sanity;
                costs.Add(new CardData.CardElementCost { Element = element, Stats = { Stat(stats, -3) } });
                sequences.Add(new CardData.CardElementSequence { Element = element, Amount = 2, Stats = { Stat(stats, 10) }, Characters = { "Cat" } });
                sequences.Add(new CardData.CardElementSequence { Element = element, Amount = 3, Stats = { Stat(stats, 20) }, Characters = { "Cat", "Owl" } });
            }

            // The stuff choices' probabilities, 0.7 and 0.3, sum to 1, as do the template choices'
            // 0.6 and 0.4.
            List<Card.StuffChoice> stuff = new List<Card.StuffChoice>
            {
                new Card.StuffChoice { StuffPrefab = Asset("Stuff/Tree"), Probability = 0.7f },
                new Card.StuffChoice { StuffPrefab = Asset("Stuff/Rock"), Probability = 0.3f },
            };
            // Pair has two element anchors and one stuff anchor, Single has one element anchor and
            // two stuff anchors; every element anchor may take any of the four elements.
            CardGenerator generator = Set(Asset("Data/CardGenerator").AddComponent<CardGenerator>(), "_cardTemplates", new List<CardGenerator.CardTemplateChoice>
            {
                new CardGenerator.CardTemplateChoice { CardPrefab = MakeTemplate("Templates/Pair", 2, 1, elements, stuff), Probability = 0.6f },
                new CardGenerator.CardTemplateChoice { CardPrefab = MakeTemplate("Templates/Single", 1, 2, elements, stuff), Probability = 0.4f },
            });

            Set(Asset("Data/CardData").AddComponent<CardData>(), "_cardGenerator", generator, "_cardElementCosts", costs, "_cardElementSequences", sequences,
                "_phaseStatusChange", new List<CardData.StatsValue> { Stat(Hunger, -5), Stat(Sanity, -5) },
                "_gaugeSpeed", new List<CardData.GaugeSpeed>
                {
                    new CardData.GaugeSpeed { Stats = Hunger, BeginSpeed = 2.0f, PhaseIncreaseSpeed = 0.5f },
                    new CardData.GaugeSpeed { Stats = Sanity, BeginSpeed = 1.0f, PhaseIncreaseSpeed = 0.5f },
                });

            // The sequences name Cat and Owl; these assets carry those names, with a +5 Sanity
            // bonus for Cat and +5 Hunger for Owl.
            MakeCharacter(Asset("Characters/Cat"), Stat(Sanity, 5));
            MakeCharacter(Asset("Characters/Owl"), Stat(Hunger, 5));

            GameObject number = Asset("UI/Number");
            Set(number.AddComponent<NumberUI>(), "_text", Child(number, "Text").AddComponent<TextMeshPro>(), "_icon", Child(number, "Icon").AddComponent<SpriteRenderer>(),
                "_initialOffset", new Vector2(0.2f, 0.2f), "_movementOffset", new Vector3(0, 1, 0), "_statsIcons", new List<NumberUI.StatsIcon>
                {
                    new NumberUI.StatsIcon { Stats = Hunger, Sprite = new Sprite { name = "HungerIcon" } },
                    new NumberUI.StatsIcon { Stats = Sanity, Sprite = new Sprite { name = "SanityIcon" } },
                });

            // Only these three cards are returned, one per zone made unavailable in Build; Air is
            // registered too but reaches the game only through Resources.
            List<Card> startingCards = new List<Card>
            {
                MakeCard("Cards/FireWater", eElement.Fire, eElement.Water),
                MakeCard("Cards/Water", eElement.Water),
                MakeCard("Cards/WaterEarth", eElement.Water, eElement.Earth),
            };
            MakeCard("Cards/Air", eElement.Air);
            return startingCards;
        }

        private static GameObject Asset(string path)
        {
            // The object is named after the last path segment, so Cards/FireWater gives FireWater;
            // a path without / keeps its whole text.
            GameObject go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
            Engine.Register(path, go);
            return go;
        }

        private static GameObject Child(GameObject parent, string name, float x = 0, float y = 0)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = new Vector3(x, y, 0);
            return go;
        }

        private static IEnumerable<Transform> Children(Transform parent)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                yield return parent.GetChild(i);
            }
        }

        private static AudioClip Clip(string name)
        {
            return new AudioClip { name = name };
        }

        private static CardData.StatsValue Stat(CardData.eStats stats, int value)
        {
            return new CardData.StatsValue { Stats = stats, Value = value };
        }

        private static CardElement MakeElement(GameObject go, eElement element)
        {
            return Set(go.AddComponent<CardElement>(), "m_Element", element, "_stamp", Child(go, "Stamp"));
        }

        private static Card MakeCard(string path, params eElement[] elements)
        {
            GameObject go = Asset(path);
            for (int i = 0; i < elements.Length; i++)
            {
                // Elements sit 0.4 apart starting at x -0.2, at y 0.3, so a two-element card puts
                // them at -0.2 and 0.2. Templates place their element anchors the same way and
                // their stuff anchors at y -0.3.
                MakeElement(Child(go, elements[i].ToString(), 0.4f * i - 0.2f, 0.3f), elements[i]);
            }

            return Set(go.AddComponent<Card>(), "_selectedAsset", Child(go, "Selected"));
        }

        private static Card MakeTemplate(string path, int elementAnchors, int stuffAnchors, List<CardElement> elements, List<Card.StuffChoice> stuff)
        {
            GameObject go = Asset(path);
            List<Card.CardElementChoiceAnchor> anchors = Enumerable.Range(0, elementAnchors).Select(i => new Card.CardElementChoiceAnchor
            {
                Anchor = Child(go, "ElementAnchor" + i, 0.4f * i - 0.2f, 0.3f).transform,
                ElementPrefabs = elements.Select(e => new Card.CardElementChoice { ElementPrefab = e }).ToList(),
            }).ToList();
            List<Transform> stuffTransforms = Enumerable.Range(0, stuffAnchors).Select(i => Child(go, "StuffAnchor" + i, 0.4f * i - 0.2f, -0.3f).transform).ToList();

            return Set(go.AddComponent<CardTemplate>(), "_elementPrefabs", anchors, "_stuffAnchors", stuffTransforms, "_stuffPrefabs", stuff, "_selectedAsset", Child(go, "Selected"));
        }

        private static Character MakeCharacter(GameObject go, params CardData.StatsValue[] bonus)
        {
            go.AddComponent<Animator>();
            Child(go, "Gift").AddComponent<ParticleSystem>();
            return Set(go.AddComponent<Character>(), "_statsBonus", bonus.ToList(), "m_WalkLeftClip", Clip("StepLeft"), "m_WalkRightClip", Clip("StepRight"), "m_PopClip", Clip("Pop"));
        }
    }
}
