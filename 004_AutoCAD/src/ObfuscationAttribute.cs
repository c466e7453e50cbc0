/*
 * Declares an attribute with four settable options, each backed by a private field. It can be
 * placed on the assembly and on most kinds of types and members, can be repeated on the same
 * target, and is not inherited by derived types.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly|AttributeTargets.Class|AttributeTargets.Struct|AttributeTargets.Enum|AttributeTargets.Method|AttributeTargets.Property|AttributeTargets.Field|AttributeTargets.Event|AttributeTargets.Interface|AttributeTargets.Parameter|AttributeTargets.Delegate, AllowMultiple=true, Inherited=false)]
public sealed class ObfuscationAttribute : Attribute
{
  #region Properties

  public bool ApplyToMembers
  {
    get { return m_applyToMembers; }
    set { m_applyToMembers = value; }
  }

  public bool Exclude
  {
    get { return m_exclude; }
    set { m_exclude = value; }
  }

  public string Feature
  {
    get { return m_feature; }
    set { m_feature = value; }
  }

  public bool StripAfterObfuscation
  {
    get { return m_strip; }
    set { m_strip = value; }
  }

  #endregion
  #region Fields

  /// <summary>
  /// When a usage does not set them, the three flags default to true and Feature defaults to "all".
  /// </summary>
  bool m_applyToMembers = true;
  bool m_exclude = true;
  string m_feature = "all";
  bool m_strip = true;

  #endregion
}
