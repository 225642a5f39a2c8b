/// <summary>
/// Parameterless delegate that returns a value of type T when called.
/// </summary>
internal delegate T ValueGetter<T>();
