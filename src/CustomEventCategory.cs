/// <summary>
/// Night-event categories (CustomEvent.categories). Members are generated from
/// CustomEventEnumGenerator.enums (name = number); Events.addCategory gets them by name.
/// </summary>
public enum CustomEventCategory
{
}
