using System.Collections.Generic;
using Xunit;

public class BehaviourTreeTests
{
    private class Leaf : AINode
    {
        private readonly AINodeState result;
        public int Calls;
        public Leaf(AINodeState result) : base(null) => this.result = result;
        public override AINodeState Evaluate() { Calls++; return result; }
    }

    [Theory]
    [InlineData(AINodeState.Success)]
    [InlineData(AINodeState.Running)]
    public void SelectorStopsAtTheFirstChildThatDoesNotFail(AINodeState stop)
    {
        var later = new Leaf(AINodeState.Success);
        var selector = new AISelector(new List<AINode> { new Leaf(AINodeState.Failure), new Leaf(stop), later }, null);
        Assert.Equal(stop, selector.Evaluate());
        // Zero calls on later shows that the selector returned as soon as its second child gave
        // Success or Running.
        Assert.Equal(0, later.Calls);
        Assert.Equal(AINodeState.Failure, new AISelector(new List<AINode> { new Leaf(AINodeState.Failure) }, null).Evaluate());
    }

    [Fact]
    public void SequenceStopsAtAFailureAndRunsWhileAChildRuns()
    {
        var later = new Leaf(AINodeState.Success);
        Assert.Equal(AINodeState.Failure, new AISequence(new List<AINode> { new Leaf(AINodeState.Success), new Leaf(AINodeState.Failure), later }, null).Evaluate());
        Assert.Equal(0, later.Calls);
        // The Running child does not stop the sequence: later is still evaluated, as its count of
        // 1 shows, yet the result stays Running.
        Assert.Equal(AINodeState.Running, new AISequence(new List<AINode> { new Leaf(AINodeState.Running), later }, null).Evaluate());
        Assert.Equal(1, later.Calls);
        Assert.Equal(AINodeState.Success, new AISequence(new List<AINode> { later }, null).Evaluate());
    }

    [Fact]
    public void BlackboardLooksUpAncestorsAndClearsTheNearestHolder()
    {
        var leaf = new Leaf(AINodeState.Success);
        var middle = new AISequence(new List<AINode> { leaf }, null);
        var root = new AISelector(new List<AINode> { middle }, null);
        root.SetData("key", "root");
        Assert.Equal("root", leaf.GetData("key"));
        // A null set on middle does not hide the value that the root holds.
        middle.SetData("key", null);
        Assert.Equal("root", leaf.GetData("key"));
        middle.SetData("key", "middle");
        Assert.Equal("middle", leaf.GetData("key"));
        // Each clear removes the entry of the nearest ancestor holding the key: first middle's,
        // then root's, and a third clear finds none.
        Assert.True(leaf.ClearData("key"));
        Assert.Equal("root", leaf.GetData("key"));
        Assert.True(leaf.ClearData("key"));
        Assert.False(leaf.ClearData("key"));
        Assert.Null(leaf.GetData("key"));
    }
}
