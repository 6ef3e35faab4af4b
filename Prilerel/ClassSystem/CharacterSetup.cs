namespace Prilerel.ClassSystem
{
  /// <summary>
  /// Creates a new character profile.
  /// </summary>
  public class CharacterSetup
  {
    /// <summary>
    /// The name of the character.
    /// </summary>
    public string Name {get; set;}

    /// <summary>
    /// The character class of the character.
    /// </summary>
    public byte Class {get; set;}

    /// <summary>
    /// The level of the character.
    /// </summary>
    public int Level { get; set; }

    /// <summary>
    /// The experience of the character.
    /// </summary>
    public long Experience { get; set; } 

    /// <summary>
    /// Creates a new instance of the <c>CharacterSetup</c> class to start customizing a character.
    /// </summary>
    /// <param name="name">The name of the character.</param>
    /// <param name="playerClass">The class of the character.</param>
    public CharacterSetup(string name, byte playerClass)
    {
      // Experience is not set, so it starts at 0; Level always starts at 1.
      Name = name;
      Class = playerClass;
      Level = 1;
    }

  }
}
