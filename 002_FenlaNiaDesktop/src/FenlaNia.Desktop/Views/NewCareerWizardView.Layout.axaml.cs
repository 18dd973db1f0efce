/*
 * Lays out the new-career wizard entirely in code: a header, a scrolling stack holding the three
 * step panels, and a footer of navigation buttons, all bound by path to the view's DataContext.
 * Every step panel is created up front and only its visibility follows the step flags, so
 * switching steps never rebuilds controls or drops what was typed. Small static factories for
 * text, labels, fields, error banners, choice cards, section cards and crests are reused across
 * the steps; each returns an unparented control that the caller places. Text inputs and toggles
 * bind two-way, while choice cards send a fixed parameter to a selection command and read their
 * selected look back from a flag.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using FenlaNia.Core.Packs;
using FenlaNia.Desktop.Controls;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

// The wizard's layout: the three steps of NewCareerWizardViewModel, then back/next/cancel/create.
public partial class NewCareerWizardView
{
    /// <summary>
    /// Row 0 holds the header, which needs no Grid.SetRow because 0 is the default. Row 1 is the
    /// scrolling step stack, taking the remaining height, with MaxWidth stopping the cards from
    /// stretching across very wide windows. Row 2 is the footer.
    /// </summary>
    private void InitializeComponent()
    {
        var root = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
            Margin = new Thickness(24, 20)
        };
        Content = root;

        root.Children.Add(CreateHeader());

        var steps = new StackPanel { Spacing = 16, MaxWidth = 1120 };
        steps.Children.Add(CreateClubStep());
        steps.Children.Add(CreateRulesStep());
        steps.Children.Add(CreateReviewStep());

        var scroll = new ScrollViewer { Content = steps };
        scroll.Classes.Add("page-scroll");
        Grid.SetRow(scroll, 1);
        root.Children.Add(scroll);

        var footer = CreateFooter();
        Grid.SetRow(footer, 2);
        root.Children.Add(footer);
    }

    /// <summary>
    /// Looks the brush up once, at build time, in the application resources. The result is a fixed
    /// value that does not follow later resource changes, and it is null when the key is missing or
    /// is not a brush.
    /// </summary>
    private static IBrush? FindBrush(string key) =>
        Application.Current?.FindResource(key) as IBrush;

    private static TextBlock CreateText(string path, string? styleClass = null)
    {
        var text = new TextBlock { TextWrapping = TextWrapping.Wrap };
        text.Bind(TextBlock.TextProperty, new Binding(path));
        if (styleClass is not null)
        {
            text.Classes.Add(styleClass);
        }
        return text;
    }

    private static TextBlock CreateLabel(string text)
    {
        var label = new TextBlock { Text = text };
        label.Classes.Add("field-label");
        return label;
    }

    /// <summary>
    /// The text sits inside a Border so the danger styling frames it. Visibility comes from a
    /// separate flag path, so whether the banner shows does not depend on the text itself.
    /// </summary>
    private static Border CreateError(string textPath, string visiblePath)
    {
        var text = CreateText(textPath);
        text.Foreground = FindBrush("DangerTextBrush");
        var banner = new Border { Child = text };
        banner.Classes.Add("banner-danger");
        banner.Bind(Visual.IsVisibleProperty, new Binding(visiblePath));
        return banner;
    }

    private static StackPanel CreateField(string label, string textPath, string placeholder, string? errorPath, string? hasErrorPath)
    {
        var field = new StackPanel { Spacing = 6 };
        field.Children.Add(CreateLabel(label));

        var input = new TextBox { PlaceholderText = placeholder };
        input.Classes.Add("input");
        input.Bind(TextBox.TextProperty, new Binding(textPath) { Mode = BindingMode.TwoWay });
        field.Children.Add(input);

        // A banner is added only when both paths are given; passing just one yields a field with
        // no error display.
        if (errorPath is not null && hasErrorPath is not null)
        {
            field.Children.Add(CreateError(errorPath, hasErrorPath));
        }
        return field;
    }

    private static Button CreateChoice(object content, string commandPath, object parameter, string selectedPath)
    {
        var button = new Button { Content = content, Padding = new Thickness(14, 10), MinWidth = 150 };
        button.Classes.Add("choice-card");
        // BindClass adds the "selected" style class while the bound value is true and removes it
        // otherwise. The third argument is the anchor, passed here as null.
        button.BindClass("selected", new Binding(selectedPath), null!);
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        // The parameter is fixed at build time, for example the string "Hard" or a CrestModel
        // value, so the shared command learns which card was pressed without any binding.
        button.CommandParameter = parameter;
        return button;
    }

    private static Border CreateSection(string title, Control content)
    {
        var panel = new StackPanel { Spacing = 12 };
        var heading = new TextBlock { Text = title };
        heading.Classes.Add("section-title");
        panel.Children.Add(heading);
        panel.Children.Add(content);

        var card = new Border { Child = panel };
        card.Classes.Add("card");
        return card;
    }

    private static Control CreateHeader()
    {
        var header = new StackPanel { Spacing = 6, Margin = new Thickness(0, 0, 0, 12) };

        var title = new TextBlock { Text = "Nova Carreira" };
        title.Classes.Add("h1");
        header.Children.Add(title);

        header.Children.Add(CreateText("StepTitle", "subtitle"));
        header.Children.Add(CreateError("GeneralError", "HasGeneralError"));
        return header;
    }

    // Step 1: a club of the pack, or a custom club with colours and crest model.
    private Control CreateClubStep()
    {
        var step = new StackPanel { Spacing = 14 };
        step.Bind(Visual.IsVisibleProperty, new Binding("IsStep1"));

        var customSwitch = new ToggleSwitch
        {
            OnContent = "Criar meu próprio clube",
            OffContent = "Escolher um clube do pacote"
        };
        // The two-way binding writes IsCustomClub back when the switch flips. Through their
        // visibility bindings, that swaps the pack club list and the custom club section below.
        customSwitch.Bind(ToggleSwitch.IsCheckedProperty, new Binding("IsCustomClub") { Mode = BindingMode.TwoWay });
        customSwitch.Bind(InputElement.IsEnabledProperty, new Binding("CanCreateCustomClub"));
        step.Children.Add(customSwitch);

        step.Children.Add(CreateError("ClubSelectionError", "HasClubSelectionError"));

        var packClubs = new StackPanel { Spacing = 12 };
        // The leading "!" negates the bound value, so this list and the custom section are shown
        // in alternation by the same flag.
        packClubs.Bind(Visual.IsVisibleProperty, new Binding("!IsCustomClub"));
        var filter = new TextBox { PlaceholderText = "Filtrar por nome, sigla, estado ou série" };
        filter.Classes.Add("input");
        // The two-way binding sends the typed text to ClubFilterText. The list below shows
        // FilteredClubs, so the filtering itself happens on the bound object.
        filter.Bind(TextBox.TextProperty, new Binding("ClubFilterText") { Mode = BindingMode.TwoWay });
        packClubs.Children.Add(filter);

        var clubs = new ItemsControl
        {
            ItemTemplate = CreateClubCardTemplate(),
            ItemsPanel = HorizontalWrapPanelTemplate
        };
        clubs.Bind(ItemsControl.ItemsSourceProperty, new Binding("FilteredClubs"));
        packClubs.Children.Add(clubs);
        step.Children.Add(packClubs);

        var customClub = CreateSection("Seu clube", CreateCustomClubForm());
        customClub.Bind(Visual.IsVisibleProperty, new Binding("IsCustomClub"));
        step.Children.Add(customClub);

        return step;
    }

    private static Control CreateCustomClubForm()
    {
        // The left column takes the fields and the right column sizes itself to the large crest
        // preview.
        var form = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 24 };

        var fields = new StackPanel { Spacing = 12 };
        form.Children.Add(fields);
        fields.Children.Add(CreateText("CustomClubStartingSlot", "caption"));
        fields.Children.Add(CreateField("Nome do clube", "CustomName", "Ex.: Atlético Fenlânia", "CustomNameError", "HasCustomNameError"));
        fields.Children.Add(CreateField("Sigla", "CustomAbbreviation", "Ex.: FEN", "CustomAbbreviationError", "HasCustomAbbreviationError"));
        fields.Children.Add(CreateField("Estádio", "CustomStadiumName", "Nome do estádio", "CustomStadiumNameError", "HasCustomStadiumNameError"));

        var colors = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*"), ColumnSpacing = 12 };
        // The primary picker stays in column 0 by default; only the secondary one needs an
        // explicit column.
        colors.Children.Add(CreateColorPicker("Cor principal", "CustomPrimaryColor"));
        var secondary = CreateColorPicker("Cor secundária", "CustomSecondaryColor");
        Grid.SetColumn(secondary, 1);
        colors.Children.Add(secondary);
        fields.Children.Add(colors);
        fields.Children.Add(CreateError("CustomColorError", "HasCustomColorError"));

        fields.Children.Add(CreateLabel("Modelo do escudo"));
        var models = new WrapPanel { Orientation = Orientation.Horizontal };
        // Each card draws the crest with its own fixed file and passes its CrestModel to
        // SelectCrestModelCommand. Its selected look comes from the matching Is...Selected flag.
        models.Children.Add(CreateCrestModelChoice(CrestModel.Classico, NewCareerWizardViewModel.ClassicoCrestFile, "IsClassicoSelected"));
        models.Children.Add(CreateCrestModelChoice(CrestModel.Listrado, NewCareerWizardViewModel.ListradoCrestFile, "IsListradoSelected"));
        models.Children.Add(CreateCrestModelChoice(CrestModel.Redondo, NewCareerWizardViewModel.RedondoCrestFile, "IsRedondoSelected"));
        models.Children.Add(CreateCrestModelChoice(CrestModel.Brasao, NewCareerWizardViewModel.BrasaoCrestFile, "IsBrasaoSelected"));
        fields.Children.Add(models);

        // The preview binds the Hex of each chosen colour option and CustomCrestFile, so it
        // redraws whenever the colours, the abbreviation or the model change.
        var preview = CreateCrest(96, "CustomPrimaryColor.Hex", "CustomSecondaryColor.Hex", "CustomAbbreviation", "CustomCrestFile");
        preview.VerticalAlignment = VerticalAlignment.Top;
        Grid.SetColumn(preview, 1);
        form.Children.Add(preview);
        return form;
    }

    private static Control CreateColorPicker(string label, string selectedPath)
    {
        var panel = new StackPanel { Spacing = 6 };
        panel.Children.Add(CreateLabel(label));
        // All pickers share the static ColorOptions list. The selection is bound two-way, so the
        // chosen option object itself is stored on the bound property.
        var picker = new ComboBox
        {
            ItemsSource = NewCareerWizardViewModel.ColorOptions,
            ItemTemplate = ClubColorItemTemplate,
            SelectionBoxItemTemplate = ClubColorSelectionTemplate,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        picker.Bind(SelectingItemsControl.SelectedItemProperty, new Binding(selectedPath) { Mode = BindingMode.TwoWay });
        panel.Children.Add(picker);
        return panel;
    }

    private static Button CreateCrestModelChoice(CrestModel model, string crestFile, string selectedPath)
    {
        var content = new StackPanel { Spacing = 6, HorizontalAlignment = HorizontalAlignment.Center };
        // Passing null skips the file binding, so the fixed file assigned on the next line is not
        // overridden. Colours and abbreviation still follow the custom club, letting every model
        // preview the user's own choices.
        var crest = CreateCrest(44, "CustomPrimaryColor.Hex", "CustomSecondaryColor.Hex", "CustomAbbreviation", null);
        crest.CrestFile = crestFile;
        crest.HorizontalAlignment = HorizontalAlignment.Center;
        content.Children.Add(crest);
        content.Children.Add(new TextBlock { Text = CrestModelCodec.DisplayName(model), HorizontalAlignment = HorizontalAlignment.Center });

        var button = CreateChoice(content, "SelectCrestModelCommand", model, selectedPath);
        button.MinWidth = 96;
        button.Margin = new Thickness(0, 0, 10, 10);
        return button;
    }

    private static ClubCrestControl CreateCrest(double size, string primaryPath, string secondaryPath, string abbreviationPath, string? crestFilePath)
    {
        var crest = new ClubCrestControl { CrestSize = size };
        crest.Bind(ClubCrestControl.PrimaryColorProperty, new Binding(primaryPath));
        crest.Bind(ClubCrestControl.SecondaryColorProperty, new Binding(secondaryPath));
        crest.Bind(ClubCrestControl.AbbreviationProperty, new Binding(abbreviationPath));
        // When no file path is given, the crest file is left for the caller to set directly.
        if (crestFilePath is not null)
        {
            crest.Bind(ClubCrestControl.CrestFileProperty, new Binding(crestFilePath));
        }
        return crest;
    }

    // Step 2: career and manager names, difficulty, squad mode, sacking and the seed (advanced).
    private static Control CreateRulesStep()
    {
        var step = new StackPanel { Spacing = 14 };
        step.Bind(Visual.IsVisibleProperty, new Binding("IsStep2"));

        var names = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*"), ColumnSpacing = 16 };
        names.Children.Add(CreateField("Nome da carreira", "CareerName", "Ex.: Rumo ao Título", "CareerNameError", "HasCareerNameError"));
        var manager = CreateField("Nome do técnico", "ManagerName", "Seu nome", "ManagerNameError", "HasManagerNameError");
        Grid.SetColumn(manager, 1);
        names.Children.Add(manager);
        step.Children.Add(CreateSection("Carreira e técnico", names));

        var difficulty = new StackPanel { Spacing = 10 };
        var difficultyChoices = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
        // The difficulty parameters are plain strings, "Easy", "Normal" and "Hard", all sent to
        // one command. The caption below shows DifficultyDisplay for the current choice.
        difficultyChoices.Children.Add(CreateChoice("Fácil", "SelectDifficultyCommand", "Easy", "IsEasySelected"));
        difficultyChoices.Children.Add(CreateChoice("Normal", "SelectDifficultyCommand", "Normal", "IsNormalSelected"));
        difficultyChoices.Children.Add(CreateChoice("Difícil", "SelectDifficultyCommand", "Hard", "IsHardSelected"));
        difficulty.Children.Add(difficultyChoices);
        difficulty.Children.Add(CreateText("DifficultyDisplay", "caption"));
        step.Children.Add(CreateSection("Dificuldade", difficulty));

        var squadMode = new StackPanel { Spacing = 10 };
        var squadChoices = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
        squadChoices.Children.Add(CreateChoice("Jogadores reais", "SelectSquadModeCommand", "Real", "IsRealPlayersSelected"));
        squadChoices.Children.Add(CreateChoice("Jogadores fictícios", "SelectSquadModeCommand", "Fictional", "IsFictionalPlayersSelected"));
        squadMode.Children.Add(squadChoices);
        squadMode.Children.Add(CreateText("SquadModeDisplay", "caption"));
        step.Children.Add(CreateSection("Elencos", squadMode));

        var rules = new StackPanel { Spacing = 10 };
        var sacking = new CheckBox { Content = "Proteger contra demissão" };
        sacking.Bind(ToggleButton.IsCheckedProperty, new Binding("ProtectAgainstSacking") { Mode = BindingMode.TwoWay });
        rules.Children.Add(sacking);
        rules.Children.Add(CreateText("SackingProtectionDisplay", "caption"));

        // The seed field sits inside an expander whose open state is bound two-way to
        // IsAdvancedExpanded. That state lives on the bound object, so it survives step switches.
        var advanced = new Expander
        {
            Header = "Avançado",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Content = CreateField("Seed da carreira", "SeedInput", "Em branco: gerada automaticamente", "SeedError", "HasSeedError")
        };
        advanced.Bind(Expander.IsExpandedProperty, new Binding("IsAdvancedExpanded") { Mode = BindingMode.TwoWay });
        rules.Children.Add(advanced);
        step.Children.Add(CreateSection("Regras", rules));

        return step;
    }

    // Step 3: the summary of the choices, then create.
    private static Control CreateReviewStep()
    {
        var summary = new StackPanel { Spacing = 14 };

        var club = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 14 };
        // Unlike the custom form, the review crest binds its colours directly on SelectedClub,
        // without Hex, and also binds the club's crest file.
        club.Children.Add(CreateCrest(64, "SelectedClub.PrimaryColor", "SelectedClub.SecondaryColor", "SelectedClub.Abbreviation", "SelectedClub.CrestFile"));
        var clubNames = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
        clubNames.Children.Add(CreateText("SelectedClub.Name", "h2"));
        clubNames.Children.Add(CreateText("SelectedClub.ShortNameWithState", "caption"));
        club.Children.Add(clubNames);
        summary.Children.Add(club);

        var rows = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), ColumnSpacing = 16, RowSpacing = 8 };
        (string Label, string Path)[] items =
        [
            ("Carreira", "CareerName"),
            ("Técnico", "ManagerName"),
            ("Dificuldade", "DifficultyDisplay"),
            ("Elencos", "SquadModeDisplay"),
            ("Demissão", "SackingProtectionDisplay"),
            ("Caixa inicial", "AdjustedInitialCashDisplay"),
            ("Seed", "SeedSummaryDisplay")
        ];
        // Each pair adds one Auto row, with the label in column 0 and the value in column 1. For
        // example, i = 5 puts "Caixa inicial" and AdjustedInitialCashDisplay on row 5. Adding a
        // pair to the array is enough to add a summary line.
        for (var i = 0; i < items.Length; i++)
        {
            rows.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            var label = CreateLabel(items[i].Label);
            Grid.SetRow(label, i);
            rows.Children.Add(label);
            var value = CreateText(items[i].Path);
            // Values get the primary text brush, which sets them apart from the field-label
            // styling of their names.
            value.Foreground = FindBrush("TextPrimaryBrush");
            Grid.SetRow(value, i);
            Grid.SetColumn(value, 1);
            rows.Children.Add(value);
        }
        summary.Children.Add(rows);

        var step = CreateSection("Resumo", summary);
        // Here the whole section card is the step, so hiding it hides the title too. The other two
        // steps bind visibility on their inner panel instead.
        step.Bind(Visual.IsVisibleProperty, new Binding("IsStep3"));
        return step;
    }

    private static Control CreateFooter()
    {
        // Cancel sits in column 0. The star column pushes the back button and the next/create slot
        // to the right edge, in columns 2 and 3.
        var footer = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"),
            ColumnSpacing = 10,
            Margin = new Thickness(0, 12, 0, 0)
        };

        var cancel = new Button { Content = "Cancelar" };
        cancel.Classes.Add("ghost");
        cancel.Bind(Button.CommandProperty, new Binding("CancelCommand"));
        footer.Children.Add(cancel);

        var back = new Button { Content = "Voltar" };
        back.Classes.Add("secondary");
        back.Bind(Button.CommandProperty, new Binding("PreviousStepCommand"));
        // The back button is hidden on the first step.
        back.Bind(Visual.IsVisibleProperty, new Binding("!IsStep1"));
        Grid.SetColumn(back, 2);
        footer.Children.Add(back);

        var next = new Button { Content = "Avançar" };
        next.Classes.Add("primary");
        next.Bind(Button.CommandProperty, new Binding("NextStepCommand"));
        // Next and create share column 3. Their flags, !IsStep3 and IsStep3, are complementary, so
        // exactly one of them shows in that slot.
        next.Bind(Visual.IsVisibleProperty, new Binding("!IsStep3"));
        Grid.SetColumn(next, 3);
        footer.Children.Add(next);

        var create = new Button { Content = "Criar carreira" };
        create.Classes.Add("accent");
        create.Bind(Button.CommandProperty, new Binding("CreateCareerCommand"));
        create.Bind(Visual.IsVisibleProperty, new Binding("IsStep3"));
        // The button is disabled while IsCreating is true, so the create command cannot be pressed
        // again during that time.
        create.Bind(InputElement.IsEnabledProperty, new Binding("!IsCreating"));
        Grid.SetColumn(create, 3);
        footer.Children.Add(create);

        return footer;
    }
}
