using System.Collections.Generic;

public static class Extensions
{
    /// <summary>
    /// Removes the first occurrence from the top and keeps the remaining order; without a match the
    /// stack ends as it started.
    /// </summary>
    public static void Remove(this Stack<ScreenSO> stack, ScreenSO screen)
    {
        var cache = new Stack<ScreenSO>();
        while (stack.Count > 0)
        {
            var pop = stack.Pop();
            if (pop == screen)
                break;

            // Elements above the target are kept in cache in reversed order.
            cache.Push(pop);
        }

        //If target element was in the middle of the stack, we have to reverse cache stack for it to appear before the greatest element
        while (cache.Count > 0)
        {
            stack.Push(cache.Pop());
        }
    }
}
