/*
 * Grades a user's answers during a test and decides which question to show next. CheckAnswer is
 * the entry point. With no answer it picks a starting question. Otherwise it calls
 * CheckQuestionAnswer to grade the current question, then applies the test's completion rule.
 * Under that rule it either marks the test finished or removes the answered questions from the
 * passed-in test and picks another. Grading compares the submitted items with the question's
 * stored answer groups through list-comparison helpers, and the other helpers offer set, ordered
 * and unordered sublist matching. CheckAnswer can change the caller's test DTO in place, so its
 * question list can shrink from one call to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuaviNia.TaldeTia.AIStudy.Enum;
using QuaviNia.TaldeTia.AIStudy.Test.App.Dtos;

namespace QuaviNia.TaldeTia.AIStudy.Test
{
    public class TestsAppService : AIStudyAppService, ITestsAppService
    {
        /// <summary>
        /// 测试试题的仓储服务
        /// </summary>
        private readonly ITestsRepository _testsRepository;

        public TestsAppService(ITestsRepository testsRepository)
        {
            _testsRepository = testsRepository;
        }

        /// <summary>
        /// 重新核对用户回答结果
        /// </summary>
        /// <param name="test"></param>
        /// <param name="answer"></param>
        /// <param name="currentQuestionId"></param>
        /// <returns></returns>
        public async Task<CheckAnswerResponseDto> CheckAnswer(UserTestsPageResponseDto test,UserTestAnswerDto? answer, Guid currentQuestionId)
        {
            var result = new CheckAnswerResponseDto();
            // A null answer means nothing has been answered yet, so only a starting question is
            // chosen and the IsQuestionComplate, IsRight and IsTestComplate flags keep their
            // defaults.
            if (answer == null)
            {
                switch (test.QuestionShowType)
                {
                    case QuestionShowType.Sequence:
                        // Sequence mode starts from the first question in the list; an empty list
                        // leaves Question null.
                        var sequenceQuestion = test.Questions.FirstOrDefault();
                        if (sequenceQuestion != null)
                        {
                            // One of the question's prompts is picked at random, so the same
                            // question can appear with different text or media on each call;
                            // Next(n) yields an index from 0 to n-1.
                            var sequencePrompt = sequenceQuestion.Prompts[Random.Shared.Next(sequenceQuestion.Prompts.Count)];
                            result.Question = new CheckAnswerResponseDtoQuestion()
                            {
                                Id = sequenceQuestion.Id,
                                Prompt = new Dtos.QuestionPromptsDto()
                                {
                                    Text = sequencePrompt.Text,
                                    Url = sequencePrompt.Url
                                }
                            };
                        }
                        break;
                    case QuestionShowType.Random:
                        // The count check keeps Next from being asked to pick from an empty list;
                        // for example, with 4 questions Next(4) gives an index from 0 to 3.
                        var randomQuestion = test.Questions.Count > 0 ? test.Questions[Random.Shared.Next(test.Questions.Count)] : null;
                        if (randomQuestion != null)
                        {
                            var randomPrompt = randomQuestion.Prompts[Random.Shared.Next(randomQuestion.Prompts.Count)];
                            result.Question = new CheckAnswerResponseDtoQuestion()
                            {
                                Id = randomQuestion.Id,
                                Prompt = new Dtos.QuestionPromptsDto()
                                {
                                    Text = randomPrompt.Text,
                                    Url = randomPrompt.Url
                                }
                            };
                        }
                        break;
                }
                return result;
            }
            // From here the result comes from grading the current question, and the empty result
            // built above is replaced.
            result = await CheckQuestionAnswer(test, answer, currentQuestionId);
            // An unfinished or wrong answer is returned as graded, with no next question attached,
            // so the caller stays on the current question.
            if (result.IsQuestionComplate)
            {
                if (result.IsRight)
                {
                    // Under CompleteType.All a single complete, right answer ends the test.
                    if (test.CompleteType == CompleteType.All)
                    {
                        result.IsTestComplate = true;
                        return result;
                    }
                    if (test.CompleteType == CompleteType.AllRight)
                    {
                        // Under AllRight the test ends only when the IDs of all answered questions
                        // cover the test's question IDs.
                        var testQuestionIds = test.Questions.Select(x => x.Id).ToList();
                        var answerQuestionIds = answer.Result.Select(x => x.Id).ToList();
                        // The comparison needs equal counts and equal sets, so duplicate IDs can
                        // still pass; for example, answers for a, a, b against questions a, b, b
                        // count as equal.
                        var equalResult = AreGuidListsEqualIgnoreOrder(testQuestionIds, answerQuestionIds);
                        if (equalResult)
                        {
                            result.IsTestComplate = true;
                            return result;
                        }
                        // Drops every answered question from the caller's list, so both the next
                        // pick and later calls see only unanswered questions; for example, 5
                        // questions with 2 answered leaves 3.
                        test.Questions.RemoveAll(x => answerQuestionIds.Contains(x.Id));
                        // Uses the same selection as the null-answer branch, now over the
                        // remaining questions only.
                        switch (test.QuestionShowType)
                        {
                            case QuestionShowType.Sequence:
                                var sequenceQuestion = test.Questions.FirstOrDefault();
                                if (sequenceQuestion != null)
                                {
                                    var sequencePrompt = sequenceQuestion.Prompts[Random.Shared.Next(sequenceQuestion.Prompts.Count)];
                                    result.Question = new CheckAnswerResponseDtoQuestion()
                                    {
                                        Id = sequenceQuestion.Id,
                                        Prompt = new Dtos.QuestionPromptsDto()
                                        {
                                            Text = sequencePrompt.Text,
                                            Url = sequencePrompt.Url
                                        }
                                    };
                                }
                                break;
                            case QuestionShowType.Random:
                                var randomQuestion = test.Questions.Count > 0 ? test.Questions[Random.Shared.Next(test.Questions.Count)] : null;
                                if (randomQuestion != null)
                                {
                                    var randomPrompt = randomQuestion.Prompts[Random.Shared.Next(randomQuestion.Prompts.Count)];
                                    result.Question = new CheckAnswerResponseDtoQuestion()
                                    {
                                        Id = randomQuestion.Id,
                                        Prompt = new Dtos.QuestionPromptsDto()
                                        {
                                            Text = randomPrompt.Text,
                                            Url = randomPrompt.Url
                                        }
                                    };
                                }
                                break;
                        }
                        return result;
                    }
                    // Any other completion type returns the graded result with no next question
                    // and the test not marked complete.
                    return result;

                }
                else
                {
                    return result;
                }
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// 检查用户問題回答
        /// </summary>
        /// <param name="test"></param>
        /// <param name="answer"></param>
        /// <param name="currentQuestionId"></param>
        /// <returns></returns>
        public async Task<CheckAnswerResponseDto> CheckQuestionAnswer(UserTestsPageResponseDto test,UserTestAnswerDto? answer, Guid currentQuestionId)
        {
            var result = new CheckAnswerResponseDto();
            // The current question must exist in the test; otherwise the empty result reports it
            // as unfinished.
            var currentQuestion = test.Questions.FirstOrDefault(x => x.Id == currentQuestionId);
            if (currentQuestion == null)
            {
                return result;
            }
            // The submitted answer for the current question is found by ID among all the answers
            // the user has sent so far.
            var currentQuestionAnswer = answer.Result.FirstOrDefault(x => x.Id == currentQuestionId);
            if (currentQuestionAnswer == null)
            {
                return result;
            }
            var questionAnswerLength = currentQuestionAnswer.AnswerItems.Count;
            // The number of submitted items must equal the number of stored answer groups,
            // otherwise the answer counts as unfinished rather than wrong.
            if (questionAnswerLength != currentQuestion.Answer.Answers.Count)
            {
                return result;
            }
            List<List<Guid>> currentQuestionAnswers = new List<List<Guid>>();

            // The stored answer groups are collected and then flattened below so their total item
            // count can be checked.
            currentQuestion.Answer.Answers.ForEach(x =>
            {
                currentQuestionAnswers.Add(x.AnswerItems);
            });

            List<Guid> currentQuestionAnswersItems = new List<Guid>();

            currentQuestionAnswers.ForEach(x =>
            {
                currentQuestionAnswersItems.AddRange(x);
            });

            // Together with the earlier check, this requires the total number of items across
            // groups to equal the number of groups; for example, groups [a] and [b, c] hold 3
            // items for 2 groups, so the answer is unfinished.
            if (currentQuestionAnswersItems.Count != currentQuestionAnswer.AnswerItems.Count)
            {
                return result;
            }
            // The answer is complete; it is right when each answer item matches its group, in order.
            result.IsQuestionComplate = true;
            // Each submitted item is wrapped as a one-item list and compared group by group, so
            // each group must hold exactly that item at the same position. For example, groups
            // [a], [b] with items a, b are right, and items b, a are complete but wrong. Groups []
            // and [a, b] pass both counts but can never be right.
            result.IsRight = AreListsEqualInOrder(currentQuestionAnswer.AnswerItems.Select(x => new List<Guid> { x }).ToList(), currentQuestionAnswers);
            return result;
        }

        /// <summary>
        /// Compares sublists by position, requiring the same length and the same members in each
        /// pair while ignoring order inside a sublist. Because lengths and sets are compared
        /// separately, [a, a, b] matches [a, b, b].
        /// </summary>
        private bool AreListsEqual(List<List<Guid>> list1, List<List<Guid>> list2)
        {
            // 检查外部列表是否有相同数量的子列表
            if (list1.Count != list2.Count)
                return false;

            // 遍历每个子列表，并比较其中的 GUID 是否匹配
            for (int i = 0; i < list1.Count; i++)
            {
                // 检查两个子列表的长度是否相同
                if (list1[i].Count != list2[i].Count)
                    return false;

                // 将子列表转换为 HashSet 来比较内容是否一致（无关顺序）
                var set1 = new HashSet<Guid>(list1[i]);
                var set2 = new HashSet<Guid>(list2[i]);

                // 检查两个 HashSet 是否相等
                if (!set1.SetEquals(set2))
                    return false;
            }

            // 如果所有的子列表都匹配，则返回 true
            return true;
        }

        /// <summary>
        /// 顺序不能乱
        /// </summary>
        /// <param name="list1"></param>
        /// <param name="list2"></param>
        /// <returns></returns>
        private bool AreListsEqualInOrder(List<List<Guid>> list1, List<List<Guid>> list2)
        {
            // 检查外部列表是否具有相同数量的子列表
            if (list1.Count != list2.Count)
                return false;

            // 遍历两个列表，逐个比较子列表
            for (int i = 0; i < list1.Count; i++)
            {
                // 检查两个子列表的长度是否相同
                if (list1[i].Count != list2[i].Count)
                    return false;

                // 按顺序比较子列表中的 GUID
                if (!list1[i].SequenceEqual(list2[i]))
                    return false;
            }

            // 如果所有的子列表和元素都相同，则返回 true
            return true;
        }

        /// <summary>
        /// 这个控制子列表顺序可乱， 子列表元素顺序不能乱
        /// </summary>
        /// <param name="list1"></param>
        /// <param name="list2"></param>
        /// <returns></returns>
        private bool AreAllSublistsMatched(List<List<Guid>> list1, List<List<Guid>> list2)
        {
            // 检查外部列表是否具有相同数量的子列表
            if (list1.Count != list2.Count)
                return false;

            // 将 list2 复制一份，用于删除已经匹配的子列表（避免重复匹配）
            var list2Copy = new List<List<Guid>>(list2);

            // 遍历 list1 中的每个子列表，检查 list2Copy 中是否存在匹配的子列表
            foreach (var sublist1 in list1)
            {
                // Each sublist of list1 must claim a distinct sublist of list2 that is equal
                // element by element, in any outer order. For example, [[a, b], [c]] matches [[c],
                // [a, b]] but not [[b, a], [c]]. The copy is a new outer list holding the same
                // inner lists, so removing claimed entries leaves list2 itself unchanged. Removal
                // also stops one list2 sublist from matching two identical list1 sublists.
                var isMatched = false;

                // 在 list2Copy 中查找与 sublist1 匹配的子列表
                for (int i = 0; i < list2Copy.Count; i++)
                {
                    // 检查 sublist1 和当前 list2 的子列表是否相同
                    if (sublist1.SequenceEqual(list2Copy[i]))
                    {
                        // 一旦找到匹配的子列表，删除该子列表，防止后续重复匹配
                        list2Copy.RemoveAt(i);
                        // 标记匹配成功
                        isMatched = true;
                        // 匹配成功，退出内层循环
                        break;
                    }
                }

                // 如果当前 sublist1 没有在 list2Copy 中找到匹配的子列表，返回 false
                if (!isMatched)
                    return false;
            }

            // 如果所有的子列表都匹配成功，返回 true
            return true;
        }

        /// <summary>
        /// 这个不控制子列表顺序可乱， 子列表元素可以乱
        /// </summary>
        /// <param name="list1"></param>
        /// <param name="list2"></param>
        /// <returns></returns>
        private bool AreAllSublistsMatchedIgnoreOrder(List<List<Guid>> list1, List<List<Guid>> list2)
        {
            // 检查外部列表是否具有相同数量的子列表
            if (list1.Count != list2.Count)
                return false;

            // 将 list2 复制一份，用于删除已经匹配的子列表（避免重复匹配）
            var list2Copy = new List<List<Guid>>(list2);

            // 遍历 list1 中的每个子列表，检查 list2Copy 中是否存在匹配的子列表
            foreach (var sublist1 in list1)
            {
                // Works like the ordered matcher, except that a pair matches when the two sublists
                // have the same length and the same set of members; for example, [[a, b], [c]]
                // matches [[c], [b, a]].
                var isMatched = false;

                // 在 list2Copy 中查找与 sublist1 匹配的子列表
                for (int j = 0; j < list2Copy.Count; j++)
                {
                    // 首先检查两个子列表的长度是否相同
                    if (sublist1.Count != list2Copy[j].Count)
                        continue;

                    // 将子列表转换为 HashSet 来比较内容是否一致（无关顺序）
                    var set1 = new HashSet<Guid>(sublist1);
                    // The length check above skips pairs of different size before building sets;
                    // without it, [a, a] and [a] would count as equal because their sets are both
                    // {a}.
                    var set2 = new HashSet<Guid>(list2Copy[j]);

                    // 检查两个 HashSet 是否相等
                    if (set1.SetEquals(set2))
                    {
                        // 一旦找到匹配的子列表，删除该子列表，防止后续重复匹配
                        list2Copy.RemoveAt(j);
                        // 标记匹配成功
                        isMatched = true;
                        // 匹配成功，退出内层循环
                        break;
                    }
                }

                // 如果当前 sublist1 没有在 list2Copy 中找到匹配的子列表，返回 false
                if (!isMatched)
                    return false;
            }

            // 如果所有的子列表都匹配成功，返回 true
            return true;
        }

        /// <summary>
        /// 这个不控制子元素的顺序  只要元素包含就行
        /// </summary>
        /// <param name="list1"></param>
        /// <param name="list2"></param>
        /// <returns></returns>
        private bool AreGuidListsEqualIgnoreOrder(List<Guid> list1, List<Guid> list2)
        {
            // 首先检查两个列表的长度是否相同
            if (list1.Count != list2.Count)
                return false;

            // 将两个列表转换为 HashSet 来比较内容是否一致（无关顺序）
            var set1 = new HashSet<Guid>(list1);
            // Sets drop duplicates, so only the earlier count check tells [a, a] apart from [a];
            // lists such as [a, a, b] and [a, b, b] still compare as equal.
            var set2 = new HashSet<Guid>(list2);

            // 检查两个 HashSet 是否相等
            return set1.SetEquals(set2);
        }
    }
}
