namespace ZenriVel.DotNetShared;

/// <summary>
///     Represents the method that will handle an event when the event provides no data.
/// </summary>
/// <param name="sender">The source of the event.</param>
/// <param name="e">An object that contains no event data.</param>
public delegate Task AsyncEventHandler(object sender, EventArgs e);

/// <summary>
///     Represents the method that will handle an event when the event provides data.
/// </summary>
/// <param name="sender">The source of the event.</param>
/// <param name="e">An object that contains the event data.</param>
public delegate Task AsyncEventHandler<in TEventArgs>(object sender, TEventArgs e);
