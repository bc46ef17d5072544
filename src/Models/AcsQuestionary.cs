/*
 * Pairs one AcsQuestionHdr with an AcsQuestionDtl list, which starts null because nothing here
 * creates it.
 */
using System.Collections.Generic;

namespace WellaTor.Models
{
    public class AcsQuestionary
    {
        public AcsQuestionHdr questionHdr { get; set; }
        public List<AcsQuestionDtl> questionDtl { get; set; }
        public string typeQuestionary { get; set; }
    }
}
