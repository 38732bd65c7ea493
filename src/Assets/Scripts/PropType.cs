// Wall props cut holes in the walls on load
public enum PropType
{
    None,
    Wall
}

public enum SpecialPropType
{
    None,
    Door,
    Chair,
    ChairWithRegulation,
    Person
}
