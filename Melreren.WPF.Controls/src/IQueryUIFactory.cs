/*
 * Declares a contract that gives a query title and builds a QueryViewModel from a ProfileViewModel
 * and a QueryInfo.
 */
using System;

using Melreren.WPF.Controls.ProfileTreeControl;
using Melreren.AlvaDex;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

namespace Melreren.WPF.Controls {
    public interface IQueryUIFactory {
        String QueryTitle { get; }
        QueryViewModel CreateViewModel(ProfileViewModel pvm, QueryInfo queryInfo);
    }

}
