/*
 * Maps each of the four GroupError members to a fixed English sentence.
 */
using System;

namespace DrivePortNetModel
{
    public static class GroupErrorExtensions
    {
        public static string GetDescription(this GroupError groupError)
        {
            // Any value outside the four named members, such as (GroupError)7, reaches the discard
            // arm and throws ArgumentOutOfRangeException carrying that value, so a new member
            // needs its own arm here.
            var description = groupError switch
            {
                GroupError.MAX_POS_DIFF_EXCEEDED => "The maximum position difference has been exceeded",
                GroupError.MAX_LOAD_DIFF_EXCEEDED => "The maximum load difference has been exceeded",
                GroupError.NON_SIMULTANEOUS_MOVEMENT => "Non simultaneous movement is not allowed for this group",
                GroupError.GROUP_MEMBER_UNHEALTHY => "At last one driveport in this group has unresolved problems",
                _ => throw new ArgumentOutOfRangeException(paramName: nameof(groupError), actualValue: groupError, message: null)
            };

            return description;
        }
    }
}
