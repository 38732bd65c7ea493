/*
 * Describes a creatable asset that links a set of disabilities to a problem with a severity, a
 * display event and a message.
 */
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

[CreateAssetMenu(fileName="DisabilityProblem", menuName="DisabilityProblem")]
public class DisabilityProblem : ScriptableObject
{
    [UniqueIdentifier]
    public string uniqueIdentifier;

    [EnumFlag]
    public Disability disabilities;
    public DisabilityProblemSeverity severity;
    public DisabilityProblemEvent displayEvent;
    [TextArea]
    public string message;
}
