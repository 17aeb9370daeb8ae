/// <summary>
/// Night-event categories (CustomEvent.categories). Members would be generated from
/// CustomEventEnumGenerator.enums (name = number); none are here, so a category's ToString() is its
/// number. CustomEvent.fire passes that text to Events.addCategory, which matches it against the
/// generator's entry names.
/// </summary>
public enum CustomEventCategory
{
}
