/*
 * Wraps a whole array as a one-element list of array segments.
 */
using System;
using System.Collections.Generic;

public static partial class AsyncSockets {
  public static IList<ArraySegment<T>> toIList<T> (T[] buffer) {
    return (IList<ArraySegment<T>>) new ArraySegment<T>[1] { new ArraySegment<T>(buffer) };
  }
}
