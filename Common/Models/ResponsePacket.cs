/*
 * Base of the server response packets, holding the command, status and chunk position used to
 * reassemble multi-part replies. Each helper either tests status against one value or compares
 * current_chunk with total_chunk.
 */
using log4net; 

namespace Common.Models
{
    public class ResponsePacket
    {
        public APICommands command { get; set; }
        public Common.status status { get; set; }

        public int total_chunk { get; set; }
        public int current_chunk { get; set; }
        public ushort sequence_id { get; set; }


        public bool RequestFailed()
        {
            if (this.status == Common.status.failed)
            {
                return true;
            }
            return false;
        }

        public bool RequestError()
        {
            if (this.status == Common.status.error)
            {

                return true;
            }
            return false;
        }
        public bool RequestFailedAccountBlocked()
        {
            if (this.status == Common.status.accountBlocked)
            {
                return true;
            }
            return false;
        }
        public bool RequestFailedPasswordExpired()
        {
            if (this.status == Common.status.passwordExpired)
            {
                return true;
            }
            return false;
        }
        public bool RequestFailedInvalidStrongNewPassword()
        {
            if (this.status == Common.status.strongNewPasswordInvalid)
            {
                return true;
            }
            return false;
        }
        public bool RequestFailedInvalidNewPassword()
        {
            if (this.status == Common.status.newPasswordInvalid)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True once current_chunk reaches or passes total_chunk: chunk 2 of 3 is incomplete, 3 of
        /// 3 is complete, and 0 of 0 also counts as complete.
        /// </summary>
        public bool IsComplete()
        {
            if (current_chunk < total_chunk)
                return false;
            return true;
        }

        /// <summary>
        /// True only for the second and later chunks of a multi-chunk reply, such as chunk 2 of 3.
        /// Chunk 1 and single-chunk replies return false.
        /// </summary>
        public bool AddData()
        {
            if (total_chunk > 1 && current_chunk > 1)
                return true;
            return false;
        }

        /// <summary>
        /// Requires an exact match, unlike IsComplete, so chunk 4 of 3 is complete but is not the
        /// last chunk.
        /// </summary>
        public bool LastChunk()
        {
            if (total_chunk == current_chunk) return true;
            return false;
        }
    }
}
