/*
 * Empty class in the Components namespace that declares no members.
 */
namespace BreatheLite.MauiBlazor.Components;
public class _Imports
{
}
