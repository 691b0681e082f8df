/*
 * Runs the game scene headlessly and checks its behaviour through the log and scene state:
 * start-up, dealing, card selection and placement, phase scoring, gauges, escape, floating
 * numbers, followers, animation events and the card data rules. Each test class derives from
 * SceneTest, whose constructor captures console output and builds and starts a fresh Scene before
 * every test. Tests then move simulated time forward with S.Wait, drive input through S.Play,
 * S.TapCard, S.TapZone, S.Begin and S.Escape, and assert on text read back with Log and Count.
 * Parallel runs are turned off because the console redirect is process-wide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Builds the scene as example/ does, wakes it, and reads what the game logs.</summary>
public abstract class SceneTest : IDisposable
{
    protected readonly Scene S;
    /// <summary>
    /// Collects everything the game writes to the console while a test runs; Log drains it.
    /// </summary>
    private readonly StringWriter _log = new StringWriter();
    /// <summary>
    /// Kept so Dispose can put the real console back after the test.
    /// </summary>
    private readonly TextWriter _console = Console.Out;

    protected SceneTest()
    {
        // Redirected before the scene is built, so output from Build and Start, such as the theme
        // sound, is captured.
        Console.SetOut(_log);
        S = Scene.Build();
        S.Start();
    }

    public void Dispose()
    {
        // Only the console is restored; the scene is not torn down here, and each test builds its
        // own.
        Console.SetOut(_console);
    }

    /// <summary>What was logged since the last call.</summary>
    protected string Log()
    {
        string text = _log.ToString();
        // Clearing the buffer after reading means the next call sees only new output; tests call
        // Log() and ignore the result just to discard earlier lines.
        _log.GetStringBuilder().Clear();
        return text;
    }

    protected static int Count(string text, string part)
    {
        // Escaping matters because the logged tags use brackets: unescaped, "[COST]" would be a
        // character class matching any single C, O, S or T.
        return Regex.Matches(text, Regex.Escape(part)).Count;
    }

    /// <summary>
    /// Reaches a running phase 1 as the start-up test does: after 3.1 seconds the title is up, the
    /// first Play opens the briefing and the second closes it and starts the run.
    /// </summary>
    protected void StartRun()
    {
        S.Wait(3.1f);
        S.Play();
        S.Play();
    }

    protected float Fill(int gauge)
    {
        // Gauge level is read from the Image fill amount, which is 1.0 when full.
        return S.Gauges[gauge].GetComponent<Image>().fillAmount;
    }

    protected void WaitWhile(Func<bool> condition)
    {
        // The 6000-frame cap stops a condition that never turns false from hanging the test; the
        // assertion that follows then fails instead.
        for (int i = 0; i < 6000 && condition(); i++)
        {
            S.Wait(Scene.FrameTime);
        }
    }
}

public class JobTests : SceneTest
{
    [Fact]
    public void StartUpGoesFromTheStudioPopupThroughTitleAndBriefingToTheRun()
    {
        Assert.Contains("[Sound] Theme (loop)", Log());
        S.Skip();
        S.Wait(0.5f);
        Assert.True(S.Studio.gameObject.activeSelf);
        S.Wait(2.6f);
        Assert.False(S.Studio.gameObject.activeSelf);
        Assert.True(S.Title.gameObject.activeSelf);
        Assert.Equal("", S.TitlePhaseText.text);
        S.Play();
        Assert.True(S.Brief.gameObject.activeSelf);
        S.Play();
        Assert.False(S.Brief.gameObject.activeSelf);
        Assert.Equal("PHASE 1", S.PhaseLabel.text);
        // Describe returns "-" for an empty zone, so the journey opens with three filled zones and
        // the last two open.
        Assert.Equal(new[] { "Fire Water", "Water", "Water Earth", "-", "-" }, S.Zones.Select((z, i) => Scene.Describe(S.ZoneCard(i))));
        Assert.All(S.Anchors.Select((a, i) => S.HandCard(i)), Assert.NotNull);
        Assert.Equal(1.0f, Fill(0));
        S.Wait(1);
        // After one second in phase 1 hunger has fallen by 0.02 and sanity, on the next line, by
        // 0.01.
        Assert.Equal(0.98, Fill(0), 3);
        Assert.Equal(0.99, Fill(1), 3);
    }

    [Fact]
    public void DealingPopsACardOntoEveryAnchorOneAfterAnotherWithASound()
    {
        StartRun();
        // The whole deal plays its sound once, not once per card.
        Assert.Equal(1, Count(Log(), "[Sound] AddCards"));
        S.Wait(0.15f);
        // At 0.15 seconds the first card has started growing while the fourth is still at scale 0,
        // which shows the cards pop in one after another.
        Assert.True(S.HandCard(0).transform.localScale.x > 0);
        Assert.Equal(0, S.HandCard(3).transform.localScale.x);
        S.Wait(0.5f);
        Assert.All(S.Anchors.Select((a, i) => S.HandCard(i)), card =>
        {
            Assert.Equal(0.65f, card.transform.localScale.x);
            Assert.NotEmpty(card.Elements);
        });
    }

    [Fact]
    public void TappingAHandCardLiftsItAgainLowersItAnotherMovesTheSelection()
    {
        StartRun();
        Card first = S.HandCard(0), second = S.HandCard(1);
        Log();
        S.TapCard(0);
        // A selected card is raised to y 0.7 and gets a child named "Selected"; tapping it again
        // lowers it and removes the marker.
        Assert.Equal(0.7, first.transform.localPosition.y, 3);
        Assert.Contains(first.GetComponentsInChildren<Transform>(), t => t.name == "Selected");
        Assert.Contains("[Sound] CardSelect", Log());
        S.TapCard(0);
        Assert.Equal(Vector3.zero, first.transform.localPosition);
        Assert.DoesNotContain(first.GetComponentsInChildren<Transform>(), t => t.name == "Selected");
        S.TapCard(0);
        S.TapCard(1);
        // Selecting a second card lowers the first, so only one card is lifted at a time.
        Assert.Equal(0, first.transform.localPosition.y);
        Assert.Equal(0.7, second.transform.localPosition.y, 3);
    }

    [Fact]
    public void APlayedCardFliesToItsZoneWhichIgnoresTapsUntilItLands()
    {
        StartRun();
        Card first = S.HandCard(0), second = S.HandCard(1);
        S.TapCard(0);
        S.TapZone(3);
        S.TapCard(1);
        // Zone 3 is still waiting for the first card to land, so this tap is ignored and the
        // second card stays in hand slot 1, still selected.
        S.TapZone(3);
        Assert.Same(second, S.HandCard(1));
        S.Wait(1);
        Assert.Same(first, S.ZoneCard(3));
        Assert.Contains("[Sound] CardDropEnd", Log());

        // The second card is still selected, so this tap swaps: the landed first card returns to
        // hand slot 0 and the second flies to the zone.
        S.TapZone(3);
        Assert.Same(first, S.HandCard(0));
        S.Wait(1);
        Assert.Same(second, S.ZoneCard(3));

        // With nothing selected, tapping a filled zone sends its card straight back to its hand
        // slot and empties the zone at once.
        S.TapZone(3);
        Assert.Same(second, S.HandCard(1));
        Assert.Null(S.ZoneCard(3));
    }

    [Fact]
    public void APhaseRewardsTheRunShiftsTheJourneyAndRefillsTheHand()
    {
        StartRun();
        S.TapCard(0);
        S.TapZone(3);
        S.Wait(1);
        // Begin stays disabled until both open zones hold a card.
        Assert.False(S.BeginButton.interactable);
        S.TapCard(1);
        S.TapZone(4);
        S.Wait(1);
        Assert.True(S.BeginButton.interactable);
        Card oldest = S.ZoneCard(0), lastFixed = S.ZoneCard(2), played = S.ZoneCard(3), playedLast = S.ZoneCard(4);
        Log();

        S.Begin();
        S.Wait(22);
        string log = Log();
        // One [COST] line is logged per element on the two cards played this phase.
        Assert.Equal(played.Elements.Count + playedLast.Elements.Count, Count(log, "[COST]"));
        Assert.Contains("[SEQUENCE] Water - Gauge Sanity: + 20", log);
        Assert.Contains("[Animator] Dom: Happy", log);
        Assert.Contains("[CHARACTER] Water", log);
        Assert.Contains("[Sound] Laugh", log);
        Assert.Equal(2, Count(log, "[PHASE]"));
        Assert.True(log.IndexOf("Dom: Walk") < log.IndexOf("Dom: Idle"));
        Assert.Equal("PHASE 2", S.PhaseLabel.text);
        // Unity's overloaded == reports a destroyed object as null, so this checks that the oldest
        // journey card was destroyed rather than kept.
        Assert.True(oldest == null);
        // The journey shifts left by one: the last fixed card and both played cards move to zones
        // 0 to 2, and zones 3 and 4 open for phase 2.
        Assert.Equal(new[] { lastFixed, played, playedLast, null, null }, S.Zones.Select((z, i) => S.ZoneCard(i)));
        Assert.Matches(@"^Water\* Earth\*? \[(Cat|Owl)\]$", Scene.Describe(lastFixed));
        Assert.All(S.Anchors.Select((a, i) => S.HandCard(i)), Assert.NotNull);
        float hunger = Fill(0);
        S.Wait(1);
        // In phase 2 hunger falls by 0.025 per second, faster than the 0.02 of phase 1.
        Assert.Equal(hunger - 0.025, Fill(0), 3);
    }

    [Fact]
    public void GaugesWarnBelowTheRatioAndAnEmptyOneEndsTheRunOnce()
    {
        StartRun();
        S.TapCard(0);
        S.TapZone(3);
        S.TapCard(1);
        S.TapZone(4);
        S.Wait(1);
        S.Begin();
        S.Wait(22);
        Image hunger = S.Gauges[0].GetComponent<Image>();
        // Waits until hunger drops below 0.19 so the warning is active; sampling 30 frames catches
        // the pulse and punch animations at some point.
        WaitWhile(() => Fill(0) > 0.19f);
        bool pulsed = false, punched = false;
        for (int i = 0; i < 30; i++)
        {
            S.Wait(Scene.FrameTime);
            pulsed |= !hunger.color.Equals(Color.white);
            punched |= S.Gauges[0].transform.localScale.x != 1;
        }
        Assert.True(pulsed && punched);
        S.GaugeController.AddGaugeValue(CardData.eStats.Hunger, 30);
        S.Wait(Scene.FrameTime);
        // Raising hunger by 30 takes it back above the warning level, and the colour returns to
        // white on the next frame.
        Assert.Equal(Color.white, hunger.color);

        Log();
        WaitWhile(() => !S.Title.gameObject.activeSelf);
        // An empty gauge ends the run and returns to the title, which reports the phase reached;
        // the sanity gauge no longer drains afterwards.
        Assert.Equal("PHASE 2", S.TitlePhaseText.text);
        float sanity = Fill(1);
        S.Wait(1);
        Assert.Equal(sanity, Fill(1));
        S.Play();
        S.Play();
        string log = Log();
        // A single FadeIn and a single deal after restarting show the run ended only once; the new
        // run is back at phase 1 with full gauges.
        Assert.Equal(1, Count(log, "FadeIn"));
        Assert.Equal(1, Count(log, "[Sound] AddCards"));
        Assert.Equal("PHASE 1", S.PhaseLabel.text);
        Assert.Equal(1.0f, Fill(0));
    }

    [Fact]
    public void EscapeEndsARunAndQuitsOutsideOne()
    {
        StartRun();
        // During a run Escape returns to the title and stops the gauges; the second Escape, at the
        // title, asks the engine to quit.
        S.Escape();
        Assert.True(S.Title.gameObject.activeSelf);
        float hunger = Fill(0);
        S.Wait(1);
        Assert.Equal(hunger, Fill(0));
        Assert.False(Engine.QuitCalled);
        S.Escape();
        Assert.True(Engine.QuitCalled);
    }

    [Fact]
    public void FloatingNumbersShowRiseGoBackToThePoolAndAreReused()
    {
        S.Numbers.DisplayNumber(CardData.eStats.Hunger, 5, new Vector3(1, 2, 0));
        S.Numbers.DisplayNumber(CardData.eStats.Sanity, -3, new Vector3(1, 2, 0));
        NumberUI[] numbers = S.Numbers.GetComponentsInChildren<NumberUI>();
        // Positive values get a "+ " prefix and negative ones a leading space, and each stat shows
        // its own icon.
        Assert.Equal(new[] { "+ 5", " -3" }, numbers.Select(n => n.GetComponentInChildren<TextMeshPro>().text));
        Assert.Equal(new[] { "HungerIcon", "SanityIcon" }, numbers.Select(n => n.GetComponentInChildren<SpriteRenderer>().sprite.name));
        float y = numbers[0].transform.position.y;
        Assert.InRange(y, 1.8f, 2.2f);
        S.Wait(0.5f);
        Assert.True(numbers[0].transform.position.y > y);
        S.Wait(0.6f);
        // About 1.1 seconds later both numbers are gone: GetComponentsInChildren skips inactive
        // objects, so they have been deactivated back into the pool.
        Assert.Empty(S.Numbers.GetComponentsInChildren<NumberUI>());

        S.Numbers.DisplayNumber(CardData.eStats.Hunger, 1, Vector3.zero);
        // The next number reuses the pooled instance rather than creating a new one.
        Assert.Same(numbers[0], S.Numbers.GetComponentInChildren<NumberUI>());
        S.Numbers.Initialize();
        Assert.Empty(S.Numbers.GetComponentsInChildren<NumberUI>());
    }

    [Fact]
    public void FollowersJoinBehindDomNewestClosestAndInitializeRemovesThem()
    {
        Character cat = S.Characters.AddFollowingCharacter(new List<string> { "Cat" });
        Character owl = S.Characters.AddFollowingCharacter(new List<string> { "Owl" });
        Vector3 anchor = S.CharactersAnchor.position;
        Assert.Equal(anchor, S.Characters.Dom.transform.position);
        // Followers line up 1.5 units apart behind Dom, newest closest: Owl at -1.5, Cat at -3.0.
        Assert.Equal(anchor.x - 1.5, owl.transform.position.x, 3);
        Assert.Equal(anchor.x - 3.0, cat.transform.position.x, 3);
        // An unknown name logs an error, returns null and leaves the existing followers where they
        // are.
        Assert.Null(S.Characters.AddFollowingCharacter(new List<string> { "Nobody" }));
        Assert.Contains("Error: Character 'Nobody' is missing", Log());
        Assert.Equal(anchor.x - 1.5, owl.transform.position.x, 3);

        S.Characters.Dom.transform.position = Vector3.zero;
        // Initialize destroys the followers and moves Dom back to the anchor.
        S.Characters.Initialize();
        Assert.True(cat == null && owl == null);
        Assert.Equal(anchor, S.Characters.Dom.transform.position);
    }

    [Fact]
    public void AnimationEventsPlayTheirClipsAndEmitTheGift()
    {
        Log();
        S.Characters.Dom.WalkLeft();
        S.Characters.Dom.WalkRight();
        S.Characters.Dom.PlayPopClip();
        S.Characters.Dom.GiveGift();
        // The animation event methods log in call order, each step and pop playing its sound and
        // the gift emitting one particle.
        Assert.Matches(@"^\[Sound\] StepLeft.*\n\[Sound\] StepRight.*\n\[Sound\] Pop.*\n\[Particles\] Gift: 1", Log().Replace("\r", ""));
    }
}

public class RuleTests : SceneTest
{
    [Fact]
    public void CardDataFallsBackToTheLargestSequenceNotAboveTheRunAndSpeedsGrowWithThePhase()
    {
        CardData data = Resources.Load<CardData>("Data/CardData");
        CardData.CardElementSequence sequence = data.GetCardElementSequence(eElement.Air, 5);
        // Asking for 5 Air elements falls back to the largest defined sequence not above 5, which
        // is 3; for 1 or 0 there is none.
        Assert.Equal((eElement.Air, 3), (sequence.Element, sequence.Amount));
        Assert.Null(data.GetCardElementSequence(eElement.Air, 1));
        Assert.Null(data.GetCardElementSequence(eElement.Air, 0));
        Assert.Equal(3.0f, data.GetGaugeSpeed(CardData.eStats.Hunger, 2));
    }

    [Fact]
    public void AGeneratedCardNeverDrawsAnElementTypeTwice()
    {
        CardGenerator generator = Resources.Load<CardData>("Data/CardData").Generator;
        for (int i = 0; i < 100; i++)
        {
            List<eElement> types = generator.GenerateCard().Elements.Select(e => e.Element).ToList();
            // Each generated card is checked for a repeated element type over 100 draws.
            Assert.Equal(types.Distinct().Count(), types.Count);
        }
    }

    [Fact]
    public void ARunLongerThanAnySequenceIsSplitAndItsElementsStayConsumed()
    {
        StartRun();
        // The Water run across the journey is longer than any single sequence, so it is scored as
        // two sequences, +20 and +10.
        PlayWaterCards();
        string first = Log();
        Assert.Contains("[SEQUENCE] Water - Gauge Sanity: + 20", first);
        Assert.Contains("[SEQUENCE] Water - Gauge Sanity: + 10", first);
        // After scoring, the Water elements on the first three zone cards are marked consumed.
        Assert.All(S.Zones.Take(3), (z, i) => Assert.True(S.ZoneCard(i).GetCardElement(eElement.Water).Consumed));

        PlayWaterCards();
        string second = Log();
        // The consumed Water elements are not counted again, so the second phase scores only one
        // +10 sequence.
        Assert.Equal(1, Count(second, "[SEQUENCE]"));
        Assert.Contains("[SEQUENCE] Water - Gauge Sanity: + 10", second);
    }

    [Fact]
    public void WithoutAGeneratorTheHandTakesFromThePoolWhichGetsCardsBackByName()
    {
        // Setting the generator to null through reflection makes the hand deal from the fixed card
        // pool instead.
        Scene.Set(Resources.Load<CardData>("Data/CardData"), "_cardGenerator", null);
        string[] pool = { "Air", "FireWater", "Water", "WaterEarth" };
        StartRun();
        Assert.Equal(pool, S.Anchors.Select((a, i) => S.HandCard(i).name).OrderBy(n => n));
        // The four pool cards are all in the hand, so the pool has nothing left to load.
        Assert.Null(CardManager.Instance.LoadCard());
        S.Escape();
        S.Play();
        S.Play();
        // After the run ends and restarts the same four cards are dealt again, so the pool got
        // them back by name.
        Assert.Equal(pool, S.Anchors.Select((a, i) => S.HandCard(i).name).OrderBy(n => n));
    }

    [Fact]
    public void AFinishedRunIgnoresTapsAndASecondDeathDoesNothing()
    {
        StartRun();
        S.TapCard(0);
        // Emptying hunger ends the run while a card is selected.
        S.GaugeController.AddGaugeValue(CardData.eStats.Hunger, -100);
        // After the run ends, the zone tap places nothing and the card tap lifts nothing.
        S.TapZone(3);
        S.TapCard(1);
        S.Wait(1);
        Assert.Null(S.ZoneCard(3));
        Assert.Equal(0, S.HandCard(1).transform.localPosition.y);
        // A second empty gauge does not start another fade.
        S.GaugeController.AddGaugeValue(CardData.eStats.Sanity, -100);
        Assert.Equal(1, Count(Log(), "FadeIn"));
    }

    /// <summary>Lands a Water card on each open zone, as the hand does, and plays the phase.</summary>
    private void PlayWaterCards()
    {
        // Only zones still open are filled, so cards already on the journey stay in place.
        foreach (DropZone zone in S.Zones.Where(z => z.IsAvailable))
        {
            // Drops straight onto the journey, skipping the hand's selection and flight.
            S.Journey.DropCard(zone, UnityEngine.Object.Instantiate(Resources.Load<Card>("Cards/Water")));
        }

        S.Begin();
        S.Wait(15);
    }
}
