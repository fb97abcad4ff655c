/*
 * Keeps the last four Vector2 values added, dropping the oldest once full; Get returns them oldest
 * first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Solribex.Presentation.View.Components.Avalonia.Maquina;

internal sealed class CircularArray
{
    private Queue<Vector2> array = new Queue<Vector2>();
    private int maxSize = 4;

    /// <summary>
    /// True from the fourth Add onward, since the count never shrinks.
    /// </summary>
    public bool Enable() => array.Count == maxSize;
    public void Add(Vector2 value)
    {
        if (array.Count == this.maxSize)
        {
            array.Dequeue();
        }
        array.Enqueue(value);
    }

    public Vector2[] Get() => array.ToArray();
}
