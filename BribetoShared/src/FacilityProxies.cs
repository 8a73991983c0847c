/*
 * Turns facility lists into category groups for display. SetCollection applies the name text
 * filter and then the subclass's FilterByCategory, and assigns the result to TargetList on the
 * main thread. The subclasses split facilities by whether the category matches the FACILITIES1
 * pattern, either excluding the default facility or keeping only it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Bribeto.Shared;

public abstract class FacilityModelProxyList : ProxyList<Grouping<String, FacilityModel>>
{
    /// <summary>
    /// Matched as a case-insensitive substring of Name. A null value is treated as empty, which
    /// means no filtering.
    /// </summary>
    public string textFilter = "";

    /// <summary>
    /// Matches categories that start with one of the FACILITIES1_CATEGORIES words, after optional
    /// leading whitespace; the match is case sensitive.
    /// </summary>
    private static Regex Fac1Regex = new Regex(@"^\s*(" + Config.FACILITIES1_CATEGORIES + ")", RegexOptions.Compiled);

    protected abstract IEnumerable<Grouping<String, FacilityModel>> FilterByCategory(IEnumerable<FacilityModel> facilities);

    /// <summary>
    /// The category must not be null, because Regex.Match throws on null input.
    /// </summary>
    protected bool isFacilities1(string category) => Fac1Regex.Match(category).Success;

    protected IEnumerable<FacilityModel> Filter(IEnumerable<FacilityModel> facilities)
    {
        textFilter ??= "";
        if (textFilter.Length > 0 && facilities != null)
        {
            return facilities.Where(f => f.Name.Contains(textFilter, StringComparison.InvariantCultureIgnoreCase));
        }
        return facilities;
    }

    public void SetCollection(IEnumerable<FacilityModel> facilities)
    {
        // Posted to the main thread, so TargetList changes after this method returns. A null input
        // gives an empty list rather than null.
        Device.BeginInvokeOnMainThread(() =>
        {
            //  never want null
            TargetList = (facilities == null)
                ? new List<Grouping<String, FacilityModel>>()
                : FilterByCategory(Filter(facilities));
        });
    }
}

public class GroupsProxyList : FacilityModelProxyList
{
    protected override IEnumerable<Grouping<String, FacilityModel>> FilterByCategory(IEnumerable<FacilityModel> facilities)
    {
        // Keeps categories that do not match the pattern, sorted by category and then name, with
        // one group per category.
        return facilities.Where(f => !isFacilities1(f.Category) && (f.Id != Config.DEFAULT_FACILITY_ID))
            .OrderBy(f => f.Category).ThenBy(f => f.Name)
            .GroupBy(f => f.Category).Select(activityGroup => new Grouping<String, FacilityModel>(activityGroup.Key, activityGroup));
    }
}

public class AllClassesProxyList : FacilityModelProxyList
{
    protected override IEnumerable<Grouping<String, FacilityModel>> FilterByCategory(IEnumerable<FacilityModel> facilities)
    {
        // GroupBy keeps first-seen order, so groups follow their lowest-Priority member. For
        // example, category B with a priority 1 item comes before category A whose items are
        // priority 2.
        return facilities.Where(f => isFacilities1(f.Category) && (f.Id != Config.DEFAULT_FACILITY_ID))
            .OrderBy(f => f.Priority).ThenBy(f => f.Category).ThenBy(f => f.Name)
            .GroupBy(f => f.Category).Select(activityGroup => new Grouping<String, FacilityModel>(activityGroup.Key, activityGroup));
    }
}

public class ClassesProxyList : AllClassesProxyList
{
    protected override IEnumerable<Grouping<String, FacilityModel>> FilterByCategory(IEnumerable<FacilityModel> facilities)
    {
        // The same as the base class, except that within a category the items are ordered by
        // ZipCode before Name.
        return facilities.Where(f => isFacilities1(f.Category) && (f.Id != Config.DEFAULT_FACILITY_ID))
            .OrderBy(f => f.Priority).ThenBy(f => f.Category).ThenBy(f => f.ZipCode).ThenBy(f => f.Name)
            .GroupBy(f => f.Category).Select(activityGroup => new Grouping<String, FacilityModel>(activityGroup.Key, activityGroup));
    }
}

public class DefaultFacilityProxyList : FacilityModelProxyList
{
    protected override IEnumerable<Grouping<String, FacilityModel>> FilterByCategory(IEnumerable<FacilityModel> facilities)
    {
        // Keeps only the default facility, so the result has at most one group.
        return facilities.Where(f => f.Id == Config.DEFAULT_FACILITY_ID)
            .OrderBy(f => f.Name)
            .GroupBy(f => f.Category).Select(activityGroup => new Grouping<String, FacilityModel>(activityGroup.Key, activityGroup));
    }
}
