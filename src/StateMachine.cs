namespace SolribexEngine.Util;

/// <summary>A state with what to do on entering it, on each update while in it, and on leaving it.</summary>
public class StateNode<T>(T state, Action<StateMachine<T>> onEnter, Action<StateMachine<T>> onUpdate, Action<StateMachine<T>> onExit)
{
    public T State { get; } = state;
    internal void Enter(StateMachine<T> machine) => onEnter(machine);
    internal void Update(StateMachine<T> machine) => onUpdate(machine);
    internal void Exit(StateMachine<T> machine) => onExit(machine);
}

/// <summary>
/// Starts in the first node's state. Each Update enters the current state if it is not active
/// yet, updates it, and when the update changed CurrentState, leaves the old state and enters
/// the new one.
/// </summary>
public class StateMachine<T>
{
    private readonly List<StateNode<T>> nodes;
    private StateNode<T>? active;

    public StateMachine(IEnumerable<StateNode<T>> nodes)
    {
        this.nodes = nodes.ToList();
        CurrentState = this.nodes[0].State;
    }

    public T CurrentState { get; set; }

    public bool InState(T state) => EqualityComparer<T>.Default.Equals(CurrentState, state);

    public void Update()
    {
        if (active is null || !InState(active.State)) Switch();
        active!.Update(this);
        if (!InState(active.State)) Switch();
    }

    private void Switch()
    {
        active?.Exit(this);
        active = nodes.First(n => InState(n.State));
        active.Enter(this);
    }
}
