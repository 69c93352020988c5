/*
 * Checks the gameplay scripting library against a small Actor whose Log records which actions ran,
 * in the order they ran. Is and Write turn lambdas into conditions and actions, and the library's
 * and/or/xor/not, group and if/else types combine them. A StateScriptField subclass composes four
 * named states. One test reads the resulting DefinedStates to see what each state took from the
 * others. The Trigger and SequentialPlayer tests drive the same Actor and assert on its Log after
 * each call.
 */
using System.Collections.Generic;
using System.Linq;
using IxnoNix.Framework.Utils.Gameplay;
using IxnoNix.Framework.Utils.Gameplay.Actions;
using IxnoNix.Framework.Utils.Gameplay.Conditions;
using Xunit;

namespace FightNRage.Tests
{
    public class GameplayScriptingTests
    {
        /// <summary>
        /// Every condition and action in this file runs on this target. Each Write action applied
        /// adds one entry to Log, so Log shows both which actions ran and their order. Ready is
        /// read by the conditions that gate the trigger and the sequence's condition step.
        /// </summary>
        public class Actor
        {
            public List<string> Log = new List<string>();
            public bool Ready;
        }

        /// <summary>
        /// Per-state data given to ComposeState; the inheritance test reads Value back to check
        /// that CHILD keeps its own 2 rather than BASE's default.
        /// </summary>
        public struct Def
        {
            public int Value;
        }

        /// <summary>
        /// The lambda ignores its actor and returns the captured value, so the condition's result
        /// is fixed when it is built.
        /// </summary>
        static ICondition<Actor> Is(bool value)
        {
            return new ConditionCode<Actor>(o => value);
        }

        /// <summary>
        /// The text is captured when the action is built; each application adds it to that actor's
        /// Log.
        /// </summary>
        static IAction<Actor> Write(string text)
        {
            return new ActionCode<Actor>(o => o.Log.Add(text));
        }

        /// <summary>
        /// Each row gives a and b, then the expected and, or and xor of them. In every row, not is
        /// checked against !a and ConditionAlways against true.
        /// </summary>
        [Theory]
        [InlineData(false, false, false, false, false)]
        [InlineData(true, false, false, true, true)]
        [InlineData(false, true, false, true, true)]
        [InlineData(true, true, true, true, false)]
        public void CombinatorsFollowTheirTruthTables(bool a, bool b, bool and, bool or, bool xor)
        {
            var actor = new Actor();
            Assert.Equal(and, new ConditionAnd<Actor>(Is(a), Is(b)).IsTrue(actor));
            Assert.Equal(or, new ConditionOr<Actor>(Is(a), Is(b)).IsTrue(actor));
            Assert.Equal(xor, new ConditionXOr<Actor>(Is(a), Is(b)).IsTrue(actor));
            Assert.Equal(!a, new ConditionNot<Actor>(Is(a)).IsTrue(actor));
            Assert.True(new ConditionAlways<Actor>().IsTrue(actor));
        }

        [Fact]
        public void ActionCombinatorsApplyInOrderAndFollowTheirCondition()
        {
            var actor = new Actor();
            // ActionNone in the middle adds nothing, so the group contributes just a then b.
            new ActionGroup<Actor>(Write("a"), new ActionNone<Actor>(), Write("b")).Apply(actor);
            // Neither false branch writes anything, so the final Log holds exactly five entries
            // with no "no" among them.
            new ActionConditionIf<Actor>(Is(false), Write("no")).Apply(actor);
            new ActionConditionIf<Actor>(Is(true), Write("c")).Apply(actor);
            new ActionConditionIfElse<Actor>(Is(true), Write("d"), Write("no")).Apply(actor);
            new ActionConditionIfElse<Actor>(Is(false), Write("no"), Write("e")).Apply(actor);
            Assert.Equal(new[] { "a", "b", "c", "d", "e" }, actor.Log);
        }

        /// <summary>
        /// After Initialize, DefinedStates holds the states built here. Each Add call fills the
        /// state opened by the most recent ComposeState. CHILD names BASE as parent, COPY takes
        /// everything from CHILD, and TRIGGERS_ONLY takes only CHILD's triggers.
        /// </summary>
        class Script : StateScriptField<Actor, Def>
        {
            protected override void OnScript()
            {
                ComposeState("BASE", "action", new Def());
                AddStartAction(Write("base start"));
                AddPermittedTypes("basic");
                AddFlags("grounded");
                // Times reads back as 1 for this trigger and as -1 for the AddTriggerInfinite
                // trigger below.
                AddTrigger("fall", 1);
                AddCondition(Is(true));
                AddAction(Write("fall"));

                ComposeState("CHILD", "attack", new Def { Value = 2 }, "BASE");
                AddStartAction(Write("child start"));
                AddPermittedTypes("attack");
                AddFlags("armored");
                AddTriggerInfinite("hit");
                AddCondition(Is(true));
                AddCondition(Is(true));
                AddAction(Write("hit"));

                ComposeState("COPY", "action", new Def());
                // COPY ends up with CHILD's two triggers, two start actions and both flags:
                // CHILD's own plus those CHILD took from BASE.
                InheritFrom("CHILD");

                ComposeState("TRIGGERS_ONLY", "action", new Def());
                AddFlags("own");
                // Only triggers come across: the asserts expect no start actions, no permitted
                // categories and no grounded flag beside its own.
                InheritTriggersFrom("CHILD");
            }
        }

        [Fact]
        public void StatesInheritTriggersFlagsAndCategoriesFromTheirParents()
        {
            var script = new Script();
            script.Initialize();
            var states = script.DefinedStates;

            var child = states["CHILD"];
            Assert.Equal("attack", child.GetCategory());
            Assert.Equal(2, child.Data.Value);
            // Parent triggers come first, BASE's fall before CHILD's hit.
            Assert.Equal(new[] { "fall", "hit" }, child.Triggers.Select(t => t.Name));
            Assert.Equal(new[] { 1, -1 }, child.Triggers.Select(t => t.Times));
            Assert.True(child.HasFlags("grounded", "armored"));
            // Inheritance runs one way; BASE doesn't gain CHILD's flag.
            Assert.False(states["BASE"].HasFlag("armored"));
            Assert.True(child.PermittedCategories.Contains("basic") && child.PermittedCategories.Contains("attack"));

            var actor = new Actor();
            // Start actions run in the same parent-first order, giving base start then child
            // start.
            foreach (var action in child.StartActions)
                action.Apply(actor);
            Assert.Equal(new[] { "base start", "child start" }, actor.Log);

            var copy = states["COPY"];
            Assert.Equal(2, copy.Triggers.Length);
            Assert.Equal(2, copy.StartActions.Length);
            Assert.True(copy.HasFlags("grounded", "armored"));

            var triggersOnly = states["TRIGGERS_ONLY"];
            Assert.Equal(new[] { "fall", "hit" }, triggersOnly.Triggers.Select(t => t.Name));
            Assert.Empty(triggersOnly.StartActions);
            Assert.False(triggersOnly.HasFlags("own", "grounded"));
            Assert.Empty(triggersOnly.PermittedCategories);
        }

        [Fact]
        public void TriggerAppliesItsActionsOnlyWhenItsConditionHolds()
        {
            var actor = new Actor();
            var trigger = new Trigger<Actor>(0, new ConditionCode<Actor>(o => o.Ready), Write("x"), Write("y"));
            // Process returns whether the condition held; when it holds, both actions apply in the
            // order given.
            Assert.False(trigger.Process(actor));
            actor.Ready = true;
            Assert.True(trigger.Process(actor));
            Assert.Equal(new[] { "x", "y" }, actor.Log);
            Assert.False(trigger.IsFinite);
        }

        /// <summary>
        /// Builds six steps: two writes, a half-second wait, a write, a wait on Ready, then a last
        /// write. AddActionCode takes a parameterless lambda, so that step writes to the captured
        /// actor directly. Close is called before a player gets the script.
        /// </summary>
        static SequentialScript<Actor> MakeSequence(Actor actor)
        {
            var script = new SequentialScript<Actor>();
            script.AddActions(Write("1"));
            script.AddActionCode(() => actor.Log.Add("2"));
            script.AddWait(0.5f);
            script.AddActions(Write("3"));
            script.AddConditions(new ConditionCode<Actor>(o => o.Ready));
            script.AddActions(Write("4"));
            script.Close();
            return script;
        }

        /// <summary>
        /// One step per Update: the first two updates write 1 and 2. Three more updates (0.65 s in
        /// all) still leave two entries, and two further updates write 3. The condition step then
        /// holds the player until Ready is set. HasEnded turns true only once 4 has been written.
        /// </summary>
        [Fact]
        public void PlayerRunsOneStepPerUpdateAndWaitsForTimeAndConditions()
        {
            var actor = new Actor();
            var player = new SequentialPlayer<Actor>(actor, MakeSequence(actor));

            player.Update(0.25f);
            Assert.Equal(new[] { "1" }, actor.Log);
            player.Update(0.25f);
            Assert.Equal(new[] { "1", "2" }, actor.Log);
            player.Update(0.25f);
            player.Update(0.2f);
            player.Update(0.2f);
            Assert.Equal(new[] { "1", "2" }, actor.Log);
            player.Update(0.25f);
            player.Update(0.25f);
            Assert.Equal(new[] { "1", "2", "3" }, actor.Log);
            player.Update(0.25f);
            player.Update(0.25f);
            Assert.False(player.HasEnded);
            actor.Ready = true;
            player.Update(0.25f);
            player.Update(0.25f);
            Assert.Equal(new[] { "1", "2", "3", "4" }, actor.Log);
            Assert.True(player.HasEnded);
        }

        /// <summary>
        /// With MultiActionsPerUpdate, one Update keeps running steps until one blocks. The first
        /// update writes 1 and 2 and stops at the wait. The third update writes 3 and stops at the
        /// Ready condition. Once Ready is set, a single update writes 4 and ends the sequence.
        /// </summary>
        [Fact]
        public void PlayerWithMultiActionsRunsEveryStepUntilOneBlocks()
        {
            var actor = new Actor();
            var player = new SequentialPlayer<Actor>(actor, MakeSequence(actor)) { MultiActionsPerUpdate = true };

            player.Update(0.25f);
            Assert.Equal(new[] { "1", "2" }, actor.Log);
            player.Update(0.25f);
            Assert.Equal(new[] { "1", "2" }, actor.Log);
            player.Update(0.25f);
            Assert.Equal(new[] { "1", "2", "3" }, actor.Log);
            actor.Ready = true;
            player.Update(0.25f);
            Assert.Equal(new[] { "1", "2", "3", "4" }, actor.Log);
            Assert.True(player.HasEnded);
        }
    }
}
