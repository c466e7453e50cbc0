/*
 * Converts junction models into DTOs and copies check states back from DTOs to models. ToDto
 * recurses through SubItems, so a whole tree is mapped in one call. UpdateIsCheckedFromDto walks
 * the DTO tree and pairs each DTO with a model at the same level by comparing the model's Id, as a
 * string, with the DTO's Id.
 */
using SyroVel.PL.Models.Junctions;
using System.Collections.ObjectModel;

namespace SyroVel.Utils;

public static class JunctionMapper
{
    // Преобразование одной модели
    public static JunctionDto ToDto(JunctionM model)
    {
        return new JunctionDto
        {
            Id = model.Id.ToString(),
            Title = model.Title,
            IsChecked = model.IsChecked,
            C3DEntityType = model.C3DEntityType,
            SubItems = model.SubItems?.Select(ToDto).ToList()
        };
    }

    // Преобразование всей коллекции
    public static ObservableCollection<JunctionDto> ToDtoCollection(ObservableCollection<JunctionM> models)
    {
        return new ObservableCollection<JunctionDto>(models.Select(ToDto));
    }

    // Обновление IsChecked из Dto модели
    public static void UpdateIsCheckedFromDto(
        ObservableCollection<JunctionM> models,
        ObservableCollection<JunctionDto> dtos)
    {
        foreach (var dto in dtos)
        {
            // A DTO with no matching model is skipped, and a duplicated Id updates only the first
            // model found.
            var model = models.FirstOrDefault(m => m.Id.ToString() == dto.Id);
            if (model != null)
            {
                model.IsChecked = dto.IsChecked;
                if (model.SubItems != null && dto.SubItems != null)
                {
                    UpdateIsCheckedFromDto(
                        new ObservableCollection<JunctionM>(model.SubItems),
                        new ObservableCollection<JunctionDto>(dto.SubItems));
                }
            }
        }
    }
}
