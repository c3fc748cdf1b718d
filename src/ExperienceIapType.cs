/// <summary>
/// Experience (fan) boost products.
/// </summary>
public enum ExperienceIapType
{
    EXPERIENCE_BOOST_1
}
